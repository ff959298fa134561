/*
 * Previews a PDF in the host control through the Acrobat ActiveX wrapper, only in 32-bit
 * processes. Load returns false, with no control, if the ProgID is missing.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
 internal class PdfPreviewHandler : BasePreviewHandler
 {
	AcroPDFWrapper m_AcroPdf;

	 internal PdfPreviewHandler(ShellFilePreview parent)
		: base(parent)
	 {
	 }

	 protected override void Dispose(bool disposing)
	 {
    // Unload accepts a null field, so disposing after an earlier Unload is harmless.
    Unload();

		base.Dispose(disposing);
	 }

	 public override bool Load(ShellFilePreview p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
	 {
    // IntPtr.Size is 4 only in a 32-bit process; otherwise Load fails before base.Load runs.
    if (IntPtr.Size != 4)
    {
     Log.LogDebugMessage("OCX control is not supported in 64bit applications");
     return false;
    }
		 base.Load(p_Parent, p_Path, p_AbsolutePidl);

		 Type t = Type.GetTypeFromProgID("AcroPDF.PDF");
		 if (t == null) return false;

		 m_AcroPdf = new AcroPDFWrapper();
		 m_AcroPdf.Dock = DockStyle.Fill;
		 m_AcroPdf.Parent = HostControl;
		m_AcroPdf.Enabled = false;
     m_AcroPdf.Visible = false;
    // Reading Ocx creates the handle. If it is null, Load fails but m_AcroPdf stays set until
    // Unload releases it.
    if (m_AcroPdf.Ocx == null) return false;

    // Viewer options go after the path as a fragment.
    m_AcroPdf.Ocx.src = p_Path + "#view=Fit&pagemode=none&toolbar=0&statusbar=0&messages=0&navpanes=0";
    m_AcroPdf.Ocx.setLayoutMode("SinglePage");
		 HostControl.Controls.Add(m_AcroPdf);

		 return true;
	 }

	 public override void Show()
	 {
		 if (m_AcroPdf != null)
		 {
			 m_AcroPdf.Show();
       m_AcroPdf.Enabled = true;
        HostControl.OnAfterPreviewLoaded(new EventArgs());
		 }
	 }

	 /// <summary>
	 /// Nothing to do: Dock = Fill already resizes the control with its parent.
	 /// </summary>
	 public override void Resize()
	 {
	 }

	 public override void Unload()
	 {
		 AcroPDFWrapper acroPdf = m_AcroPdf;

		 if (acroPdf != null)
		 {
			acroPdf.Dispose();
		 }
		 m_AcroPdf = null;
	 }
 }
}
