// Stands in for the indexing service client SDK's invoice model (namespace IMSDKDocument.Invoice).
// An invoice is an XML file, written by the local store without values (recognition is not rebuilt)
// and filled by whoever edits it. One child of the root per information node, lists for the rest:
//   <Invoice Document="a.pdf">
//     <Number>F-1</Number> <Date>2024-03-01</Date> <DueDate>2024-03-31</DueDate> <CURRENCY>EUR</CURRENCY>
//     <AmountHVAT>100.00</AmountHVAT> <AmountVAT>21.00</AmountVAT> <AmountTTC>121.00</AmountTTC>
//     <SeemsValid>true</SeemsValid> <ShippingCost/> <Deposit/> <DepositNegative/> <ID_DISCOUNT/>
//     <VCSCode/> <AccountNumber/> <VATCode/> <Type/>
//     <Bases><Base Rate="21" Amount="100.00"/></Bases>
//     <VATNumbers><VATCode>BE0123456789</VATCode></VATNumbers>
//     <BankAccounts><AccountNumber>BE71096123456769</AccountNumber></BankAccounts>
//   </Invoice>
// Node names are case-sensitive; numbers and dates are written invariantly. A missing or empty node
// gives a null value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace IMSDKDocument.Invoice
{
    public class IMInvoice : IMDocument
    {
        private XDocument xml;

        internal IMInvoice(string path) : base(path, DocumentType.Invoice)
        {
        }

        public void Load()
        {
            xml = XDocument.Load(Path);
        }

        public void Save()
        {
            xml.Save(Path);
        }

        public IMInformation GetInformation(string name)
        {
            XElement element = xml.Root.Element(name);
            return element == null ? null : new IMInformation(name, element.Value);
        }

        public void PutInformation(IMInformation information)
        {
            xml.Root.SetElementValue(information.Name, information.Value ?? "");
        }

        private string Text(string name)
        {
            string value = xml.Root.Element(name)?.Value;
            return value == "" ? null : value;
        }

        private decimal? Amount(string name)
        {
            string value = Text(name);
            return value == null ? (decimal?)null : decimal.Parse(value, CultureInfo.InvariantCulture);
        }

        private DateTime? Day(string name)
        {
            string value = Text(name);
            return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        public string Number => Text("Number");
        public DateTime? Date => Day("Date");
        public DateTime? DueDate => Day("DueDate");
        public string Currency => Text("CURRENCY");
        public decimal? AmountVAT => Amount("AmountVAT");
        public decimal? AmountTTC => Amount("AmountTTC");
        public decimal? AmountHVAT => Amount("AmountHVAT");
        public bool? SeemsValid => Text("SeemsValid") is string value ? bool.Parse(value) : (bool?)null;
        public decimal? ShippingCost => Amount("ShippingCost");
        public decimal? Deposit => Amount("Deposit");
        public decimal? DepositNegative => Amount("DepositNegative");
        public decimal? Discount => Amount("ID_DISCOUNT");

        private IEnumerable<XElement> List(string list, string item)
        {
            return xml.Root.Elements(list).Elements(item);
        }

        public List<IMBase> Bases => List("Bases", "Base").Select(b => new IMBase { Rate = (decimal)b.Attribute("Rate"), Amount = (decimal)b.Attribute("Amount") }).ToList();
        public List<IMVATCode> VATNumbers => List("VATNumbers", "VATCode").Select(v => new IMVATCode { Value = v.Value }).ToList();
        public List<IMBankAccount> BankAccounts => List("BankAccounts", "AccountNumber").Select(a => new IMBankAccount { Value = a.Value }).ToList();
    }

    public class IMBase
    {
        public decimal Rate { get; internal set; }
        public decimal Amount { get; internal set; }
    }

    public class IMVATCode
    {
        public string Value { get; internal set; }
    }

    public class IMBankAccount
    {
        public string Value { get; internal set; }
        public bool HasValue => !string.IsNullOrEmpty(Value);
    }
}
