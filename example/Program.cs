// Does the calling tax-declaration program's part: connects SBInvoice and TRepSegment, and only
// when a connection is granted (RetCode 1) reads the month's invoices, the card state, the invoice
// XML and the invoice stock through them.
// Usage: SBAXExample.exe <certificate password> [year] [month] [kind: 0, 2, 11 or 12]
using System;
using System.Globalization;
using System.Threading;
using SBAXCommon;

public static class Program
{
    public static void Main(string[] args)
    {
        UseRegionalFormat();
        string password = args.Length > 0 ? args[0] : string.Empty;
        short year = args.Length > 1 ? short.Parse(args[1]) : (short)DateTime.Now.Year;
        short month = args.Length > 2 ? short.Parse(args[2]) : (short)DateTime.Now.Month;
        int kind = args.Length > 3 ? int.Parse(args[3]) : 0;

        SBInvoice invoice = new SBInvoice();
        invoice.ConnectKP(password);
        Console.WriteLine("SBInvoice.ConnectKP RetCode " + invoice.RetCode);
        if (invoice.RetCode == 1)
        {
            ReadInvoices(invoice, year, month, kind);
        }

        TRepSegment segment = new TRepSegment();
        segment.ConnectKP(password);
        Console.WriteLine("TRepSegment.ConnectKP RetCode " + segment.RetCode);
        if (segment.RetCode == 1)
        {
            ReadStock(segment, month);
        }
    }

    /// <summary>The regional date and time format that the software expects of the machine.</summary>
    public static void UseRegionalFormat()
    {
        CultureInfo culture = (CultureInfo)CultureInfo.GetCultureInfo("zh-CN").Clone();
        culture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
        culture.DateTimeFormat.LongTimePattern = "HH:mm:ss";
        CultureInfo.DefaultThreadCurrentCulture = culture;
        Thread.CurrentThread.CurrentCulture = culture;
    }

    /// <summary>Reads a connected SBInvoice: the month's invoices with their lines, the card state and the XML.</summary>
    public static void ReadInvoices(SBInvoice invoice, short year, short month, int kind)
    {
        invoice.Year = year;
        invoice.Month = month;
        invoice.InvKind = kind;
        Console.WriteLine("Invoices " + invoice.Count);
        for (long i = 1; i <= invoice.Count; i++)
        {
            invoice.MoveToPos(i);
            Console.WriteLine("{0} {1} {2:yyyy-MM-dd} {3} {4} amount {5} tax {6} lines {7}", invoice.TypeCode, invoice.InvNo,
                invoice.InvDate, invoice.Buyer, invoice.BuyTaxCode, invoice.Amount, invoice.Tax, invoice.DetailCount);
            for (long line = 1; line <= invoice.DetailCount; line++)
            {
                invoice.GetDetails(line);
                Console.WriteLine(kind == 11 ? "  {3} {4}" : "  {0} {1} tax {2}",
                    invoice.Wares_WareName, invoice.Wares_Amount, invoice.Wares_Tax, invoice.ItemName, invoice.ItemPrice);
            }
        }
        invoice.StateQuery();
        Console.WriteLine(invoice.Memo);
        DateTime first = new DateTime(year, month, 1);
        string letter = kind == 2 ? "c" : kind == 11 ? "f" : kind == 12 ? "j" : "s";
        invoice.XMLDataOut(letter, first.ToString("yyyyMMdd"), first.AddMonths(1).AddDays(-1).ToString("yyyyMMdd"));
        Console.WriteLine(invoice.InvoiceDataStream);
        invoice.DisconnectKP();
    }

    /// <summary>Reads a connected TRepSegment: the volumes of invoice stock bought in the month.</summary>
    public static void ReadStock(TRepSegment segment, short month)
    {
        segment.Month = month;
        Console.WriteLine("Volumes " + segment.Count);
        for (long i = 1; i <= segment.Count; i++)
        {
            segment.MoveToPos(i);
            Console.WriteLine("{0} {1} {2} {3} machine {4} numbers {5}", segment.InvKind, segment.TypeCode, segment.StartNo,
                segment.SegAttr, segment.Machine, segment.Numbers);
        }
        segment.DisconnectKP();
    }
}
