using System;
using System.Collections.Generic;
using System.Linq;
using IMWSConnector;
using IMWSConnector.DAL;
using System.IO;
using IMWSConnector.Service;
using IMSDKDocument;
using IMSDKDocument.Invoice;

namespace ValteNor
{
    /// <summary>
    /// Wraps one connection to the indexing service and the folder, batch and document calls made
    /// over it. Every method after Connect uses lcConnection directly, so Connect must have
    /// succeeded first.
    /// </summary>
    public class IndexMe
    {
        // variable to contain the valid connection if its made so and does not have to be re-established each time;
        public Connection lcConnection;

        /// <summary>
        /// Returns true when a live connection exists or was just made. On failure the connection
        /// is cleared to null, so the next call builds a fresh one.
        /// </summary>
        public Boolean Connect(string username, string password, string appname = "")
        {

            
            // set the url of the indexing service in case the function is used from outside the assembly
            String lsUrl = @"https://dep-indexing.winbooks.be/DepService.svc?WSDL";
            
            //make sure the app is named (this is required to connect to the server)
            if (appname == "")
            {
                // An empty appname is replaced because the server requires a named application.
                appname = "WS Sample";
            }
            //check if we already have a connection that we can re-use
            //if we call this function to connect again, it might take time to disconnect and also if the connection is still intact reconnect is an useless function
            if (lcConnection == null)
            {
                lcConnection = new Connection(appname, lsUrl, username, password);
                
            }
            else 
            { 
                 // An existing connection that still reports connected is reused without calling
                 // Connect again. One that has dropped falls through and reconnects with the
                 // credentials it was created with, not the ones passed now.
                 if (lcConnection.IsConnected()) { return true; } 
            }

            // try to connect to the server
            if (!lcConnection.Connect())
            {
                // if the connection faild return false
                lcConnection = null;
                // Clearing the field here means IsConnected is never called on a failed connection
                // object.
                return false;
            }
            // the connection succeeded, return true
            return true;
        }

        /// <summary>
        /// Sets the batch type, the compression option and the action, and only then closes the
        /// batch. Close with true queues it for processing, so the settings must come first.
        /// </summary>
        public Boolean CloseBatchAndProcessInvoice(string batchSent,Boolean compressPDF, Boolean IRSPlusService)
        {
            // This throws if Connect never succeeded, because lcConnection is then null.
            if (!lcConnection.IsConnected())
            {
                return false;
            }
            // make sure we have the documentation structure open
            DocumentDAO document = new DocumentDAO(lcConnection);
            //make sure we have the batch structure avaliable
            BatchDAO batch = new BatchDAO(lcConnection);
            
           
            // this gets the batch with id batchSent, we need this to avoid some errors the get method puts the batch in memory AND errors
            batch.Get(batchSent);
            
            // sets the type of the batch to high quality, 
            batch.SetCustomType(batchSent, 4.ToString());
            // A true compressPDF sets DONOCOMPRESS, which turns compression off, so the name reads
            // opposite to its effect. When false, no option is set and the server default applies.
            if (compressPDF == true)
            {
                // if this is true, no compression will be applied to the files, this means, that there will be no redaction off the bank account, references, and other metadata
                // if false, as in no flag is set, compression will take place and depending on the batch type, metadata can be lost
                batch.SetOption(batchSent, "DONOCOMPRESS", "TRUE");
            }
            
            // The action is set again even if CreateBatch already set it, so the flag passed here
            // is the one in force at close.
            if (IRSPlusService == true)
            {
                //as the name implies, this is to process batches with the invoices with irs plus as the main package,i
                batch.SetAction(batchSent, BatchDAO.Action.ACTION_IRS_PLUS);
            }
            else
            {
                batch.SetAction(batchSent, BatchDAO.Action.ACTION_INVOICE);
            }
            // closes the batch(puts it in a queue to be processed), we set the boolean(that determines if a batch is to be processed) to true
            if (batch.Close(batchSent, true))
            {
                // The result of Close is the only outcome reported. Failures in the earlier Set
                // calls are not checked.
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Only the result of the last file is returned, so an earlier failure is hidden by a later
        /// success. An empty array returns false.
        /// </summary>
        public Boolean addMultipuleDocumentsToExistingBatch(string lsSentBatch, string[] laFilesToAdd)
        {
            // set the return boolean to true
            Boolean loReturn = false;
            // go through all documents and add them 1 by 1, if it fails catch the bool and send it in the return
            for (int i =0; i<laFilesToAdd.Count(); i++)
            {
                // Each call overwrites loReturn.
                loReturn = addDocumentToExistingBatch(lsSentBatch, laFilesToAdd[i]);
            }
            //return the result
            return loReturn;
        }
        /// <summary>
        /// Returns false only for an empty file name. The result of Upload is not checked, so any
        /// other path returns true.
        /// </summary>
        public Boolean addDocumentToExistingBatch(string lsSentBatch, string fileToAdd)
        {
            // make sure we have the documentation structure open
            DocumentDAO document = new DocumentDAO(lcConnection);
            // if the rest of the url is empty, return false
            if (fileToAdd == "")
            {
                return false;
            }
            // upload the file
            document.Upload(lsSentBatch, fileToAdd, null);
            return true;
        }
        /// <summary>
        /// Looks the folder up by VAT number first, so each VAT number maps to one folder. A new
        /// folder is named "name_vat", for example "Acme" with "BE123" gives "Acme_BE123".
        /// </summary>
        public Folder CreateFolder(string folderName, string lsVatnr)
        {
            // return null if there is no connection
            if (!lcConnection.IsConnected())
            {
                return null;
            }
            // start the folderstructure
            FolderDAO folder = new FolderDAO(lcConnection);
            // see if the VatNumber folder exists.
            Folder res = folder.GetByVAT(lsVatnr);
            // if it does not exist create the new folder
            if (res == null)
            {
                //add the VAT number to the folder name
                folderName = folderName + "_" + lsVatnr;
                //create new folder
                folder.Create(folderName, lsVatnr);
                // get the new Folder
                res = folder.GetByVAT(lsVatnr);
            }
            // return the folder, if the folder exists a valid folder will be returned otherwise it will be null
            return res;
        }
        /// <summary>
        /// Returns the batch id, or an empty string when the folder or the batch could not be made.
        /// Callers must test for an empty string before using the id.
        /// </summary>
        public string CreateBatch(string batchName, Boolean plusService, string lsVATnumber, string folderName)
        {
            // create a new batch and return the name off the batch
            string lsSentBatch = "";
            // create the folder:

            Folder res = CreateFolder (folderName, lsVATnumber);
            //if the folder could not be created or gotten return an empty string
            if(res==null)
                {
                    return "";
                }



            // connect to the batch structure
            BatchDAO batch = new BatchDAO(lcConnection );
            //if the batch structure could not be accessed return ""
                if (batch == null)
                {
                    // A constructor never returns null, so this branch does not run.
                    return "";
                }
                // create the actual batch
                lsSentBatch = batch.Create(batchName, res.id, "");
                //if the batch was not created return ""
                if (batch.IsError)
                {
                    // IsError is checked before the id is used for SetAction.
                    return "";
                }
                // do the processing needed for the batch to start() whether the client uses indexme or plusservice
                if (plusService) { batch.SetAction(lsSentBatch, BatchDAO.Action.ACTION_IRS_PLUS); }
                else { batch.SetAction(lsSentBatch, BatchDAO.Action.ACTION_INVOICE); }
                // send the batchname back for processing by the client
                return lsSentBatch;
            
        }

        /// <summary>
        /// Always returns true. The null check cannot fail, and the outcome of DeleteAll is not
        /// looked at.
        /// </summary>
        public Boolean deleteBatch(string batchnrSent)
        {
            //open the batchstructure
            BatchDAO batch = new BatchDAO(lcConnection);
            //return false if the structure could not be opened
            if (batch == null) { return false; }
            // delete the batch created
            batch.DeleteAll(batchnrSent);
            // return true
            return true;
        }

        /// <summary>
        /// Returns the result batch id, or an empty string when the input is invalid or no result
        /// exists yet, so an empty string also means not ready. A download needs a non-empty
        /// outputPath, which is checked before any server call.
        /// </summary>
        public string CheckBatchIfReady(string batchSent, Boolean downloadIfReady, string outputPath, Boolean onlyXML)
        {
            //declare the variable that will be send as output, its emtpy by default
            string lsResult = "";
            //if the input batch is empty, return an empty string
            if (batchSent == "")
            {
                return "";
            }

            // if they want the file to be downloaded when ready, outputpath needs to be filled in, return an empty string
            if (downloadIfReady == true)
            {
                if (outputPath == "")
                {
                    return "";
                }
            }

            //start the document structure
            DocumentDAO document = new DocumentDAO(lcConnection);
            //start the batch structure
            BatchDAO batch = new BatchDAO(lcConnection);
            // The values of loBatch and of the first GetResult are unused. GetResult is called
            // twice and only the second value is kept.
            Batch loBatch = null;

            //get the batch we are looking for
            loBatch = batch.Get(batchSent);
            // this should not be needed
            Batch resBat = batch.GetResult(batchSent);
            
            // get the results poster for this batch result
            resBat = batch.GetResult(batchSent);

            
            //if its empty return an empty string
            if (resBat == null)
            {
                // A null result means processing has not produced a result batch.
                return "";
            }
            //load the batch ID into the resultstring as output, the correct path will be created in the DownloadWithResultBatch function
            lsResult = resBat.id;
            // if the batch is ready and they choose not to download it, return the path to the batch
            if (downloadIfReady == false)
            {
                // The same id is returned whether or not files were downloaded.
                return lsResult;
            }
            else
            {
                //download the files from the batch and return the string, this string is practically the same as when they do not download the files.
                DownloadWithResultBatch(resBat.id, outputPath, onlyXML);                
                return lsResult;                          

            }

        }
        /// <summary>
        /// Pages through the result batch 10 documents at a time. For example, 25 documents gives
        /// offsets 0, 10 and 20. Output files are written into outputPath, which is created if it
        /// is missing.
        /// </summary>
        public void DownloadWithResultBatch(string batchResult, string outputPath, Boolean onlyXML)
        {
            // declare helpstring
            string lcTypeOfDocument = "";
            // open the documentstructure
            DocumentDAO document = new DocumentDAO(lcConnection);
            
            // this is the amount of files in the batch, it is needed to be able to repeat the loop
            // basically at the moment, 10 pdf's and 10 .xml's is added (or however many needs to be)
            // this loop, repeats itself once for every 10 files in the batch.
            int listCount = document.GetCount(batchResult, false,"");
            
            // go through the different pages if the sum of the documents in the batch is bigger than 10
            // keep in mind that this is set to 10, this can be increased to either 100(the max) or any other value needed,
            // this has to be set at the same time in the getRandge function
            if(onlyXML)
            {
                // With onlyXML, GetRange is asked for the XML documents only.
                lcTypeOfDocument = "XML";
            }
            // Creating a directory that already exists is allowed and does nothing.
            Directory.CreateDirectory(outputPath);

            
            // The step of 10 must match the count passed to GetRange. Otherwise documents are
            // skipped or fetched twice.
            for (int i = 0; i < listCount; i = i + 10) 
            {
                //create/get the list of documents in the file, this returns an array of docuemnts list[i] contains a document containing all the data
                Document[] list = document.GetRange(batchResult, false, lcTypeOfDocument, i, 10, "Name ASC");//false is considering you want to have the documents with errors downloaded, in case of a bacth batch, this should always be false
                //loop through all the documents and download the PDF file, the PDF file,will always be there, that's the point of the whole index me 

                for (int x = 0; x < list.Length; x++)
                {
                    if(onlyXML==true)
                    {
                        // The extension is compared without regard to case, so "xml" and "XML"
                        // both match.
                        if(list[x].Extention.ToUpperInvariant().CompareTo("XML")==0)
                        {
                            document.Download(list[x], outputPath, null);
                        }
                    }
                    else
                    {
                        document.Download(list[x], outputPath, null);
                    }

                   
                }
            }
            
        }

        /// <summary>
        /// Downloads every document whose name contains docid starting at character 18. Returns the
        /// result of the last download, or false when none matched.
        /// </summary>
        public Boolean DownloadWithDOCID(string batchResult, string outputPath,string docid)
        {
            // get the length of the searchstring
            int lenght = docid.Length;
            // open the documentstructure
            DocumentDAO document = new DocumentDAO(lcConnection);

            // this is the amount of files in the batch, it is needed to be able to repeat the loop
            // basically at the moment, 10 pdf's and 10 .xml's is added (or however many needs to be)
            // this loop, repeats itself once for every 10 files in the batch.
            int listCount = document.GetCount(batchResult, false, "");
            Boolean lReturn = false;
            // go through the different pages if the sum of the documents in the batch is bigger than 10
            // keep in mind that this is set to 10, this can be increased to either 100(the max) or any other value needed,
            //  this has to be set at the same time in the getRandge function
            Directory.CreateDirectory(outputPath);
            for (int i = 0; i < listCount; i = i + 10)
            {
                //create/get the list of documents in the file, this returns an array of docuemnts list[i] contains a document containing all the data
                Document[] list = document.GetRange(batchResult, false, "", i, 10, "Name ASC");//false is considering you want to have the documents with errors downloaded, in case of a bacth batch, this should always be false
                //loop through all the documents and download the PDF file, the PDF file,will always be there, that's the point of the whole index me 
                for (int x = 0; x < list.Length; x++)
                {
                        // Substring throws when a name is shorter than 18 plus the length of
                        // docid. It compares an exact span only, not a prefix or a search.
                        if(list[x].Name.Substring(18,lenght)==docid)
                        {
                            lReturn = document.Download(list[x], outputPath, null);
                        }
                }
            }
            return lReturn;

        }

        /// <summary>
        /// Returns a flat array with the values of all invoices in order. Each invoice adds
        /// infoTypes.Length entries, so for example 3 invoices and 2 types give 6 values. Documents
        /// that are not invoices add nothing.
        /// </summary>
        public string[] getInvoiceInfoFromFolder(string lsFolder, string[] infoTypes)
        {
            // this declares a list in wich the infotypes will be added to be sent to the client
            // as we don't know how many values will be send back, we did not start off with a hard coded array
            // this will be translated into a array before the function ends
            List<string> MetaInfo = new List<string>();
            //load the invoices
            IMDocuments documents = new IMDocuments(lsFolder);
            //load the folder
            documents.Load();

            //go through all the documents in the folder
            for (int a = 0; a < documents.Count(); a++)
            {
                // get the individual document
                IMDocument oDoc = documents[a];
                // start the variable that will contain the actual invoice
                IMInvoice myInvoice = null;
                // see if it really is a invoice we are about to load, if they are not invoices stop here
                if (oDoc.Type != IMDocument.DocumentType.Invoice)
                {
                    // Skipping here keeps the output a whole multiple of infoTypes.Length.
                    continue;
                }
                // it is an invoice, cast it in the actual invoice
                 myInvoice = (IMInvoice)oDoc;
                //  load the entire document, this loads all the headers and footers into memory so we can access the metadata
                 myInvoice.Load();
                // this creates an array/list with the same size as the array with the types of metadata we want
                 string[] info = new string[infoTypes.Count()];
                 // this fills this array
                info = getMetadataFromInvoice(myInvoice, infoTypes);
                // go through the result and send the metadata one by one into the return socket
                for (int lSel = 0; lSel < info.Count(); lSel++)
                {
                    //add the string to the Strings so it will be sent back to the return 
                    MetaInfo.Add(info[lSel]);
                }

                 
               
               

            }
            // the colection comes in like a list, it needs to be converted to a array before it can be sent
            string[] res = new string[MetaInfo.Count];
            // The array allocated above is replaced by the one ToArray returns.
            res = MetaInfo.ToArray();
            // send this to the client
            return res;

        }

        /// <summary>
        /// Returns one value per requested type for a single file. When the file is not an invoice,
        /// every value stays null.
        /// </summary>
        public string[] getInvoiceInfoFromFile(string lsFile, string[] infoTypes)
        {

            //load the invoice, there are multiple ways, since we already have the name we load it from the filename
            IMDocument Doc = IMDocument.FromFile(lsFile);

            // declare the invoice
            IMInvoice myInvoice = null;
            // this creates an array/list with the same size as the array with the types of metadata we want
            string[] MetaInfo = new string[infoTypes.Count()];
            // check if the document indeed is a good document, if not it will be empty
            if (Doc.Type == IMDocument.DocumentType.Invoice)
            {
                myInvoice = (IMInvoice)Doc;
                myInvoice.Load();
                // this fills this array
                MetaInfo = getMetadataFromInvoice(myInvoice, infoTypes);
            }                
       
            return MetaInfo;
        }

        /// <summary>
        /// Maps each lowercase key to the node name used in the XML and saves after every value.
        /// laMetavalues must be at least as long as laMetatypes. An unknown key returns false, but
        /// the values already saved stay written. A file that is not an invoice returns false.
        /// </summary>
        public Boolean modifyMetadata_XML(string lsFile,string[] laMetatypes,string[] laMetavalues)
        {
            //load the invoice, there are multiple ways, since we already have the name we load it from the filename
            IMDocument Doc = IMDocument.FromFile(lsFile);

            // declare the invoice
            IMInvoice myInvoice = null;
            //save the document as information so we can pass the values and save the document again
            IMInformation gooiinformatie=null;
            // the metadata in the structure in the program is different then in the xml
            string lsInformation= "";

            // check if the document indeed is a good document, if not it will be empty
            if (Doc.Type == IMDocument.DocumentType.Invoice)
            {
                myInvoice = (IMInvoice)Doc;
                myInvoice.Load();
            }
            else
            {
                return false;
            }
            // go trough all the different metadata that needs processing, the array should have the same lenght as the laMetavaluea
            for (int a = 0; a < laMetatypes.Count(); a++)
            {
                switch (laMetatypes[a])
                {
                    case "number":
                        // The XML node names are case-sensitive. "CURRENCY" and "ID_DISCOUNT"
                        // differ in style from the other names on purpose.
                        lsInformation = "Number";
                        break;
                    case "date":
                        lsInformation = "Date";
                        break;
                    case "duedate":
                        lsInformation = "DueDate";
                        break;
                    case "currency":
                        lsInformation = "CURRENCY";
                        break;

                    case "amountvat":
                        lsInformation = "AmountVAT";
                        break;
                    case "amountttc":
                        lsInformation = "AmountTTC";
                        break;
                    case "amounthvat":
                        lsInformation = "AmountHVAT";
                        break;
                    case "vcscode":
                        lsInformation = "VCSCode";
                        break;
                    case "accountnumber":
                        lsInformation = "AccountNumber";
                        break;
                    case "discount":
                        lsInformation = "ID_DISCOUNT";
                        break;
                    case "creditnote":
                        // The creditnote key writes the Type node, which getMetadataFromInvoice reads
                        // back for the key "type".
                        lsInformation = "Type";
                        break;
                    case "bankaccount":
                        // Both accountnumber and bankaccount write the same AccountNumber node.
                        lsInformation = "AccountNumber";
                        break;
                    case "vatnr":
                        lsInformation = "VATCode";
                        break;

                    default:
                        lsInformation = "";
                        break;
                }
                if(lsInformation=="")
                {
                    // Returning here leaves later keys unprocessed.
                    return false;
                }
                // get the metadata type
                gooiinformatie = myInvoice.GetInformation(lsInformation);
                // if it does not exist create a new information node. This is sometimes needed, it might already be there as to why the metavalue works.
                // particularly vatnr is not mandatory and there for not always printed on the PDF
                if(gooiinformatie==null)
                {
                    // A missing node is created as XML-only, because an optional value such as
                    // vatnr may not appear on the PDF.
                    gooiinformatie = IMInformation.Instanciate(lsInformation, IMInformation.InfoType.ONLY_XML);
                }
                // give the node the value.
                gooiinformatie.Value = laMetavalues[a];
                // The node is put back and saved each time, so the file on disk is updated once
                // per key.
                myInvoice.PutInformation(gooiinformatie);
                // save the value into the xml
                myInvoice.Save();
                gooiinformatie = null;
            }
            return true;
        }

        /// <summary>
        /// Builds an array the same length as infoTypes. Unknown keys, and vcscode or type when
        /// they have no value, are left null at their index.
        /// </summary>
        private string[] getMetadataFromInvoice(IMInvoice myInvoice, string[] infoTypes)
        {
            // allocate the list, it will be the same size as the parameters sent over, this makes sure we know the size of the return from the start and have all the space we need.
            string[] MetaInfo = new string[infoTypes.Count()];
            // For some reason, when we specifiy the discount for vcscode, it wont let this connect to the searching thingy
            // the path is done a diff way, so we replace it with a local object
            IMInformation ImDo = myInvoice.GetInformation("VCSCode");
            // These two are read through GetInformation instead of properties, using the node
            // names "VCSCode" and "Type".
            IMInformation ImDoType = myInvoice.GetInformation("Type");
            for (int a = 0; a < infoTypes.Count(); a++)
            {
                switch (infoTypes[a])
                {
                    // all the different values are there
                    case "path":
                        MetaInfo[a] = ((IMDocument)myInvoice).Path;
                        break;
                    case "number":
                        MetaInfo[a] = myInvoice.Number;
                        break;
                    case "date":
                        MetaInfo[a] = myInvoice.Date.ToString();
                        break;
                    case "duedate":
                        MetaInfo[a] = myInvoice.DueDate.ToString();
                        break;
                    case "currency":
                        MetaInfo[a] = myInvoice.Currency;
                        break;
                    case "amountvat":
                        MetaInfo[a] = myInvoice.AmountVAT.ToString();
                        break;
                    case "amountttc":
                        MetaInfo[a] = myInvoice.AmountTTC.ToString();
                        break;
                    case "amounthvat":
                        MetaInfo[a] = myInvoice.AmountHVAT.ToString();
                        break;
                    case "seemsvalid":
                        MetaInfo[a] = myInvoice.SeemsValid.ToString();
                        break;
                    // the path here is done with a different reference, don't know why the base reference doesnt work       
                    case "vcscode":
                        // The type test also makes sure the value is not null.
                        if (ImDo is IMInformation && ImDo.HasValue)
                        {
                            MetaInfo[a] = ImDo.Value;
                        }
                        break;
                    // the path here is done with a different reference, don't know why the base reference doesnt work
                    case "type":
                        if (ImDoType is IMInformation && ImDoType.HasValue)
                        {
                         MetaInfo[a] = ImDoType.Value;
                        }
                        break;
                   case "shippingcost":
                        MetaInfo[a] = myInvoice.ShippingCost.ToString();
                        break;
                    case "deposit":
                        MetaInfo[a] = myInvoice.Deposit.ToString();
                        break;
                    case "depositnegative":
                        MetaInfo[a] = myInvoice.DepositNegative.ToString();
                        break;
                    case "discount":
                        // return the global discount, if its the ID you want to go to myInvoice.Discounts[i].Information.ID
                        MetaInfo[a] = myInvoice.Discount.ToString();
                        break;           

                }
            }
            return MetaInfo;
        }

        /// <summary>
        /// Returns one "rate:amount" string per VAT base, for example "21:100". A file that is not an
        /// invoice gives an empty array.
        /// </summary>
        public string[] getBasesFromFile(string lsFile)
        {
             string fileName = lsFile;
            
             
             //load the doc
             IMDocument Doc = IMDocument.FromFile(fileName);
             // declare the invoice
             IMInvoice myInvoice = null;
             //declare the list that wil contain the different bases
             List <IMBase> alBases = new List<IMBase>();
             string lsResult = "";
             // check if the file is an invoice, if not its emtpy
             if (Doc.Type == IMDocument.DocumentType.Invoice)
             {
                 myInvoice = (IMInvoice)Doc;
                 myInvoice.Load();
                 // get the list with the bases it will have the same size as the amount of different vat% in the invoice
                 // most of the time there will be 1, sometimes there will be 2, 3 can occur but is very rare
                 // this gives the bases on the bottom of the invoice, which will determine the correct vat%
                 alBases = myInvoice.Bases;
             }
             // The array has one entry per base.
             string[] MetaInfo = new string[alBases.Count];
             
                 for (int x = 0; x < alBases.Count;x++)
                 {
                     IMBase oBase = alBases[x];
                     // reset the result
                     lsResult = "";
                     
                     lsResult = oBase.Rate.ToString() + ":" + oBase.Amount;
                     MetaInfo[x]=lsResult;
                      
                  }
            // return the basis
            return MetaInfo;

        }

        /// <summary>
        /// Returns an array with one entry per VAT code found. A repeated value leaves a null at
        /// its own index, so the array keeps its full length and callers must skip nulls.
        /// </summary>
        public string[] getVATnumbersFromFile(string lsFile)
        {
            //load the doc
            IMDocument Doc = IMDocument.FromFile(lsFile);
            //declare the invoice
            IMInvoice myInvoice = null;
            //open the list with the possible numbers, this list will not be the total amount of numbers, 2 numbers might be the same number
            List<IMVATCode> vatCodeNrs = new List<IMVATCode>();

            //  check if this is an invoice
            if (Doc.Type == IMDocument.DocumentType.Invoice)
            {
                myInvoice = (IMInvoice)Doc;
                myInvoice.Load();
                // get the list with some of the vat codes
                vatCodeNrs = myInvoice.VATNumbers;
            }
            string[] MetaInfo = new string[vatCodeNrs.Count];

            
            // go through all the vat numbers and add them to the array, if they already exist don't add them, than the lenght of the array will be wrong
            for(int i=0;i<vatCodeNrs.Count;i++)
            {
                    
                IMVATCode vatCodeNr = vatCodeNrs[i];
                // Only earlier indices have been filled at this point, so the check finds
                // duplicates that came earlier in the list.
                if (!MetaInfo.Contains<string>(vatCodeNr.Value))
                {
                    MetaInfo[i] = vatCodeNr.Value;
                }
                // if this number all ready exits, don't add it the array
                else
                {
                    continue;
                }
            }
                
            return MetaInfo;
        }



        /// <summary>
        /// Returns one entry per bank account. Accounts without a value stay null. A file that is
        /// not an invoice gives an empty array.
        /// </summary>
        public string[] getBankAccountFromFile(string lsfile)
        {
            //load the document
            IMDocument Doc = IMDocument.FromFile(lsfile);
            //declare the invoice
            IMInvoice myInvoice = null;
            // declare the list that will contain the different bank accounts
            List<IMBankAccount> bankAcct = new List<IMBankAccount>();
            

            // check if it is an invoice
            if (Doc.Type == IMDocument.DocumentType.Invoice)
            {
                myInvoice = (IMInvoice)Doc;
                myInvoice.Load();
                // load the bank accounts
                bankAcct = myInvoice.BankAccounts;
            }
            string[] MetaInfo = new string[bankAcct.Count];
            
                for (int x = 0; x < bankAcct.Count; x++)
                {
                if (bankAcct[x].HasValue) 
                {
                    MetaInfo[x] = bankAcct[x].Value;
                }
                               
                }
            
            // return the bank accounts
            return MetaInfo;
        }
        /// <summary>
        /// Deletes each document by id while paging through the batch in steps of 10.
        /// </summary>
        public void deleteFilesFromServer(string lsBatchResult)
        {
            // open the documentstructure
            DocumentDAO documentDAO = new DocumentDAO(lcConnection);
            int listCount;
            // this is the amount of files in the batch, it is needed to be able to repeat the loop
            // basically at the moment, 10 pdf's and 10 .xml's is added (or however many needs to be)
            // this loop, repeats itself once for every 10 files in the batch.
            listCount = documentDAO.GetCount(lsBatchResult, false,"");
            // go through the different pages if the sum of the documents in the batch is bigger than 10
            // keep in mind that this is set to 10, this can be increased to either 100(the max) or any other value needed,
            // this has to be set at the same time in the getRandge function
            for (int i = 0; i < listCount; i = i + 10) 
            {
                // create the list of documents
                Document[] list = documentDAO.GetRange(lsBatchResult, false, "", 0, 10, "Name ASC");//false is considering you want to have the documents with errors downloaded, in case of a bacth batch, this should always be false 
                //loop through all the documents and delete them from the server
                for (int x = 0; x < list.Length; x++)
                {
                    // The deleted documents leave the batch, so each page is read from the start.
                    documentDAO.Delete(list[x].id);

                }
            }

        }
        
        
    }
}
