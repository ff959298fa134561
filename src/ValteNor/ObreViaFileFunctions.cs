/*
 * Provides two helpers: a document authentication callback for the PDFXCoreAPI library, and a
 * method that reads a file's owner from its access control list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf;
using PdfSharp;

using PDFXCoreAPI;


namespace ValteNor
{
    class CDocAuthCallback : IPXC_DocAuthCallback
    {
        /// <summary>
        /// Returns without doing anything when the document or m_pxsInst is null, or when the
        /// document reports security handler type 0.
        /// </summary>
        public void AuthDoc(IPXC_Document pDoc, UInt32 nFlags)
        {
            if ((null == pDoc) || (null == m_pxsInst))
                return;

            UInt32 N = pDoc.GetSecurityHandlerType(false);
            if (0 == N)
                return;
        }

        public PDFXCoreAPI.IPXS_Inst m_pxsInst = null;
    }

    public class ObreViaFileFunctions
    {

        public string GetFileOwner(string File)
        {
            string sUser;
            // The owner is translated to an NTAccount, so the result is an account name rather
            // than a SID string.
            sUser = System.IO.File.GetAccessControl(File).GetOwner(typeof(NTAccount)).ToString();
            return sUser;
        }

    }

}
