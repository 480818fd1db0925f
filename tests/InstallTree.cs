// The tests' install tree (out/test/Bin and out/test/Config), laid anew for each test: the stand-in
// start file's database and registry Path, edition SBZJJKTY, and the test's own tax card content.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Aisino.Framework.Plugin.Core.Util;
using Aisino.FTaxBase;
using SBAXCommon;

/// <summary>
/// xUnit creates an instance for each test, so this constructor rebuilds the tree before every
/// test.
/// </summary>
public abstract class InstallTree
{
    protected const string Password = "12345678";
    protected const string TaxCode = "91110000000000000X";
    protected const string TypeCode = "1100201130";
    protected static readonly string Bin = Path.GetDirectoryName(typeof(SBInvoice).Assembly.Location);
    protected static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

    /// <summary>What the licence stand-ins answer: 1006 (registration file) or 1011 (dongle).</summary>
    private short refusal = 1006;

    /// <summary>
    /// Per instance, so a test can change it before WriteCard. In the state XML a limit of 100000
    /// gives 99999.99, versions 2 and 5 give 2.05, and "5301,539900000001" splits into 5301 and
    /// 539900000001.
    /// </summary>
    protected readonly TaxCardData Card = new TaxCardData
    {
        TaxCode = TaxCode,
        Machine = 2,
        CertPassword = Password,
        InvControlNum = "661234567890",
        InvControlBSNum = "5301,539900000001",
        LastRepDate = new DateTime(2026, 12, 1, 9, 30, 0),
        RepDate = new DateTime(2026, 12, 15),
        SQInfo = new InvSQInfo
        {
            DHYBZ = "N",
            LXSSQ = "202611",
            LXKPTIME = "20261231",
            PZSQType = new List<PZSQType>
            {
                new PZSQType { invType = InvoiceType.Special, InvAmountLimit = 100000, OffLineAmoutLimit = 500000 },
                new PZSQType { invType = InvoiceType.Common, InvAmountLimit = 10000, OffLineAmoutLimit = 100000 },
                new PZSQType { invType = InvoiceType.vehicle, InvAmountLimit = 1000000, OffLineAmoutLimit = 3000000 }
            }
        },
        StateInfo = new TaxStateInfo
        {
            IsMainMachine = 1,
            MajorVersion = 2,
            MinorVersion = 5,
            InvLimit = 100000,
            InvTypeInfo = new List<InvTypeInfo>
            {
                new InvTypeInfo { InvType = 0, LastRepDate = "2026-12-01 09:30:00", LockedDate = "2026-11-02", NextRepDate = "2026-12-15" },
                new InvTypeInfo { InvType = 12, JSPBuyInv = 1, LastRepDate = "2026-12-01 09:30:00", LockedDate = "2026-11-02", NextRepDate = "2026-12-15" }
            }
        },
        InvStock = new List<InvVolumeApp>
        {
            new InvVolumeApp { InvType = 0, TypeCode = TypeCode, HeadCode = 1201, BuyDate = new DateTime(2026, 12, 2), BuyNumber = 25, Number = 20 },
            new InvVolumeApp { InvType = 0, TypeCode = TypeCode, HeadCode = 3001, BuyDate = new DateTime(2026, 11, 20), BuyNumber = 25, Number = 25 },
            new InvVolumeApp { InvType = 2, TypeCode = "1100201320", HeadCode = 5001, BuyDate = new DateTime(2025, 12, 20), BuyNumber = 50, Number = 50 }
        }
    };

    protected InstallTree()
    {
        Program.UseRegionalFormat();
        // Card and database are closed first so the database file can be deleted; deleting a
        // missing file does nothing.
        TaxCardFactory.CreateTaxCard().TaxCardClose();
        SQLiteHelper.CloseConn();
        File.Delete(BinFile("cc3268.dll"));
        File.Delete(BinFile("SBZJCertPW.dat"));
        UseEdition("SBZJJKTY");
        // The invoicing program's install: registry Path and a new database.
        Assembly.LoadFrom(BinFile("Aisino.Framework.Startup.exe")).EntryPoint.Invoke(null, null);
    }

    protected static string BinFile(string name)
    {
        return Path.Combine(Bin, name);
    }

    protected void UseEdition(string tag)
    {
        // The tag is stored as Base64 of its GBK bytes.
        File.WriteAllText(BinFile("SBVersion.dat"), Convert.ToBase64String(Gbk.GetBytes(tag)));
        refusal = (short)(tag == "SBZJJKA6" ? 1011 : 1006);
    }

    protected void WriteCard()
    {
        using (FileStream file = File.Create(BinFile("TaxCard.xml")))
        {
            new System.Xml.Serialization.XmlSerializer(typeof(TaxCardData)).Serialize(file, Card);
        }
    }

    /// <summary>
    /// ConnectKP as the caller runs it, refused by the licence check; then the state a passed check
    /// leaves: the card and the database open again, and the connection flag set.
    /// </summary>
    protected SBInvoice ConnectedInvoice()
    {
        SBInvoice invoice = new SBInvoice();
        PassLicenceCheck(invoice, invoice.ConnectKP, () => invoice.RetCode);
        // The field name must match SBInvoice's; otherwise GetField gives null and this throws
        // NullReferenceException.
        typeof(SBInvoice).GetField("activeFlag", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(invoice, true);
        return invoice;
    }

    protected TRepSegment ConnectedSegment()
    {
        TRepSegment segment = new TRepSegment();
        PassLicenceCheck(segment, segment.ConnectKP, () => segment.RetCode);
        return segment;
    }

    private void PassLicenceCheck(object component, Action<string> connectKP, Func<short> retCode)
    {
        WriteCard();
        connectKP(Password);
        // Any other code means an earlier step failed, so the tree is wrong and the test would
        // prove nothing.
        if (retCode() != refusal)
        {
            throw new InvalidOperationException("ConnectKP returned " + retCode() + ", not the licence check's " + refusal);
        }
        Call(component, "OpenDB");
        Call(component, "OpenCard", Password);
    }

    private static object Call(object component, string method, params object[] args)
    {
        // Needs exactly one private instance method of that name; none gives null, overloads throw
        // AmbiguousMatchException.
        return component.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(component, args);
    }

    /// <summary>Inserts one row; a later value for the same column replaces an earlier one.</summary>
    protected static void Insert(string table, params (string Column, object Value)[] values)
    {
        // Keeps the last value per column in first-seen order: AddInvoice with ("SLV", null)
        // stores NULL, not 0.13.
        values = values.GroupBy(v => v.Column).Select(g => g.Last()).ToArray();
        using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + BinFile("cc3268.dll")))
        using (SQLiteCommand command = new SQLiteCommand(connection))
        {
            command.CommandText = "INSERT INTO " + table + " (" + string.Join(", ", values.Select(v => v.Column))
                + ") VALUES (" + string.Join(", ", values.Select(v => "@" + v.Column)) + ")";
            foreach ((string column, object value) in values)
            {
                // Null is sent as DBNull, so the column gets SQL NULL.
                command.Parameters.AddWithValue("@" + column, value ?? DBNull.Value);
            }
            connection.Open();
            command.ExecuteNonQuery();
        }
    }

    /// <summary>An invoice of 100.00 at 13% (13.00 tax) issued on the date.</summary>
    protected static void AddInvoice(string kind, long number, string date, params (string, object)[] more)
    {
        // The extra values come last, so they replace these; 100 plus 13 tax makes a total of 113.
        Insert("XXFP", new (string, object)[] { ("FPZL", kind), ("FPDM", TypeCode), ("FPHM", number), ("KPRQ", date),
            ("HJJE", 100.0), ("SLV", 0.13), ("HJSE", 13.0), ("GFMC", "北京买方有限公司"), ("GFSH", "91110000000000001A") }.Concat(more).ToArray());
    }

    /// <summary>A line of an invoice in XXFP_MX (detail) or XXFP_XHQD (list), at 13%.</summary>
    protected static void AddLine(string table, string kind, long number, int order, string name, double amount)
    {
        // Amount 60 gives tax 7.8 and unit price 30 for the quantity of 2.
        Insert(table, ("FPZL", kind), ("FPDM", TypeCode), ("FPHM", number), ("FPMXXH", order), ("SPMC", name), ("JE", amount),
            ("SLV", 0.13), ("SE", amount * 0.13), ("SL", 2.0), ("DJ", amount / 2), ("GGXH", "A4"), ("SPSM", "货物"), ("JLDW", "箱"));
    }

    /// <summary>Column values that name their own column, to see which property each one feeds.</summary>
    protected static (string, object)[] Named(params string[] columns)
    {
        return columns.Select(c => (c, (object)c)).ToArray();
    }
}
