/*
 * Hosts the ActiveX control with the class id below through AxHost and exposes it as
 * IAcroAXDocShim.
 */
using System.Windows.Forms;

namespace RenneBex
{
 internal class AcroPDFWrapper : AxHost
 {
  private const string ACROBAT_CLSID = "ca8a9780-280d-11cf-a24d-444553540000";

  internal AcroPDFWrapper()
    : base(ACROBAT_CLSID)
  {
  }

  public IAcroAXDocShim Ocx
  {
   get
   {
    IAcroAXDocShim ret = null;
    // GetOcx needs a window handle, so the first access creates it; the cast gives null when the
    // interface isn't implemented.
    if (IsHandleCreated == false) { CreateHandle(); }
    ret = GetOcx() as IAcroAXDocShim;

    return ret;
   }
  }
 }
}
