using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Aisino.FTaxBase;
using SBAXCommon;
using Xunit;

public class SBInvoiceTests : InstallTree
{
    private const string Issued = "2026-12-05 10:30:00";

    private static SBInvoice December(SBInvoice invoice, int kind)
    {
        invoice.Year = 2026;
        invoice.Month = 12;
        invoice.InvKind = kind;
        return invoice;
    }

    private static XmlDocument Xml(string text)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(text);
        return doc;
    }

    private static string Text(XmlDocument doc, string path)
    {
        // Null when the node is absent; an empty element gives "".
        return doc.SelectSingleNode(path)?.InnerText;
    }

    private static string[] Texts(XmlDocument doc, string path)
    {
        return doc.SelectNodes(path).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
    }

    [Fact]
    public void DisconnectKP_closes_the_card_and_the_connection()
    {
        SBInvoice invoice = ConnectedInvoice();
        invoice.DisconnectKP();
        Assert.Equal(0, invoice.RetCode);
        Assert.False(TaxCardFactory.CreateTaxCard().IsTaxOpen);
        // After DisconnectKP a position is refused as without a connection: 1100.
        invoice.MoveToPos(1);
        Assert.Equal(1100, invoice.RetCode);

        invoice = new SBInvoice();
        invoice.DisconnectKP();
        Assert.Equal(0, invoice.RetCode);
    }

    [Fact]
    public void The_month_query_counts_the_invoices_of_the_kind_in_the_month()
    {
        // The first and the last second of December count; November 30 and December 2025 do not.
        AddInvoice("s", 1, "2026-12-01 00:00:00");
        AddInvoice("s", 2, "2026-12-31 23:59:59");
        AddInvoice("s", 3, "2026-11-30 12:00:00");
        AddInvoice("s", 4, "2025-12-05 12:00:00");
        AddInvoice("c", 5, Issued);
        SBInvoice invoice = December(ConnectedInvoice(), 0);
        // Kind 0 reads FPZL s and kind 2 reads c.
        Assert.Equal(2, invoice.Count);
        invoice.InvKind = 2;
        Assert.Equal(1, invoice.Count);
    }

    [Fact]
    public void The_month_query_ignores_a_month_outside_1_to_12_and_finds_nothing_for_an_unknown_kind()
    {
        AddInvoice("s", 1, Issued);
        SBInvoice invoice = December(ConnectedInvoice(), 0);
        // A month of 13 is ignored, so December stays.
        invoice.Month = 13;
        Assert.Equal(12, invoice.Month);
        Assert.Equal(1, invoice.Count);
        invoice.InvKind = 5;
        Assert.Equal(0, invoice.Count);
    }

    [Fact]
    public void Edition_SBZJJKA6_leaves_out_invoices_flagged_in_the_sixth_place_of_YYSBZ()
    {
        AddInvoice("s", 1, Issued);
        // YYSBZ defaults to '0000000000'; a 1 or 2 in the sixth place leaves the invoice out in
        // edition SBZJJKA6.
        AddInvoice("s", 2, Issued, ("YYSBZ", "0000010000"));
        AddInvoice("s", 3, Issued, ("YYSBZ", "0000020000"));
        Assert.Equal(3, December(ConnectedInvoice(), 0).Count);
        UseEdition("SBZJJKA6");
        SBInvoice invoice = December(ConnectedInvoice(), 0);
        Assert.Equal(1, invoice.Count);
        invoice.InvoiceDataOut("s", "20261201", "20261231");
        Assert.Equal(1, invoice.Count);
    }

    [Fact]
    public void InvoiceDataOut_counts_the_invoices_of_the_kind_between_the_dates()
    {
        AddInvoice("s", 1, "2026-12-01 00:00:00");
        AddInvoice("s", 2, "2026-12-10 23:59:59");
        AddInvoice("s", 3, "2026-12-11 00:00:00");
        AddInvoice("c", 4, Issued);
        SBInvoice invoice = ConnectedInvoice();
        // The letter's case is ignored and the end date takes its whole day, to 23:59:59, so
        // invoices 1 and 2 count.
        invoice.InvoiceDataOut("S", "20261201", "20261210");
        Assert.Equal(2, invoice.Count);
        invoice.MoveToPos(1);
        // Invoice 2 is expected first; InvNo is padded to eight digits.
        Assert.Equal("00000002", invoice.InvNo);
        invoice.InvoiceDataOut("s", "20261201", "20261210");
        Assert.Equal(1, invoice.RetCode);
    }

    [Fact]
    public void InvoiceDataOut_rejects_bad_dates_and_the_next_good_call_restores_the_code_before_them()
    {
        SBInvoice invoice = ConnectedInvoice();
        invoice.MoveToPos(1);
        // With no invoices, position 1 gives 2001, the code the bad calls below must not leave
        // behind.
        Assert.Equal(2001, invoice.RetCode);
        invoice.InvoiceDataOut("s", "2026121", "20261231");
        // 1201 for a date not eight long, 1202 for month 13, 1203 for a start after the end.
        Assert.Equal(1201, invoice.RetCode);
        invoice.InvoiceDataOut("s", "20261301", "20261231");
        Assert.Equal(1202, invoice.RetCode);
        invoice.InvoiceDataOut("s", "20261231", "20261201");
        Assert.Equal(1203, invoice.RetCode);
        invoice.InvoiceDataOut("s", "20261201", "20261231");
        Assert.Equal(2001, invoice.RetCode);
    }

    [Fact]
    public void MoveToPos_reads_a_VAT_invoice_and_counts_its_detail_lines()
    {
        // BZ is stored as Base64 of GBK bytes and Memo gives it decoded.
        AddInvoice("s", 1234, Issued, ("BZ", Convert.ToBase64String(Gbk.GetBytes("备注"))), ("KPR", "张三"), ("ZYSPMC", "办公用品"));
        AddLine("XXFP_MX", "s", 1234, 1, "纸", 60);
        AddLine("XXFP_MX", "s", 1234, 2, "笔", 40);
        // Same number but kind c, so DetailCount stays 2.
        AddLine("XXFP_MX", "c", 1234, 1, "普票的行", 10);
        SBInvoice invoice = December(ConnectedInvoice(), 0);
        invoice.MoveToPos(1);
        Assert.Equal(1, invoice.RetCode);
        Assert.Equal(new[] { TypeCode, "00001234", "备注", "张三", "办公用品", "北京买方有限公司", "91110000000000001A" },
            new[] { invoice.TypeCode, invoice.InvNo, invoice.Memo, invoice.KPR, invoice.WareName, invoice.Buyer, invoice.BuyTaxCode });
        Assert.Equal(new DateTime(2026, 12, 5, 10, 30, 0), invoice.InvDate);
        // TaxRate is a percentage: SLV 0.13 gives 13.
        Assert.Equal(new[] { 100.0, 13, 13.0, 2 }, new[] { invoice.Amount, invoice.TaxRate, invoice.Tax, invoice.DetailCount });
    }

    [Fact]
    public void MoveToPos_and_GetDetails_refuse_a_position_out_of_range_or_without_a_connection()
    {
        AddInvoice("s", 1, Issued);
        AddLine("XXFP_MX", "s", 1, 1, "纸", 100);
        SBInvoice invoice = new SBInvoice();
        invoice.MoveToPos(1);
        Assert.Equal(1100, invoice.RetCode);
        invoice.GetDetails(1);
        Assert.Equal(1100, invoice.RetCode);

        invoice = December(ConnectedInvoice(), 0);
        invoice.MoveToPos(2);
        Assert.Equal(2001, invoice.RetCode);
        invoice.MoveToPos(1);
        invoice.GetDetails(2);
        Assert.Equal(2101, invoice.RetCode);
    }

    [Fact]
    public void GetDetails_reads_a_detail_line_in_line_order()
    {
        AddInvoice("s", 1, Issued);
        AddLine("XXFP_MX", "s", 1, 2, "笔", 40);
        AddLine("XXFP_MX", "s", 1, 1, "纸", 60);
        SBInvoice invoice = December(ConnectedInvoice(), 0);
        invoice.MoveToPos(1);
        invoice.GetDetails(1);
        Assert.Equal(1, invoice.RetCode);
        Assert.Equal(new[] { "纸", "A4", "货物", "箱" },
            new[] { invoice.Wares_WareName, invoice.Wares_Standard, invoice.Wares_TaxItem, invoice.Wares_Unit });
        Assert.Equal(new[] { 60, 13, 60 * 0.13 }, new[] { invoice.Wares_Amount, invoice.Wares_TaxRate, invoice.Wares_Tax });
        // Quantity 2 and price 60 / 2 = 30 come back as decimal.
        Assert.Equal(new[] { 2m, 30m }, new[] { invoice.Wares_Number, invoice.Wares_Price });
    }

    [Fact]
    public void A_list_invoice_reads_its_lines_from_the_list_table()
    {
        // QDBZ 1 makes the lines come from XXFP_XHQD; the single XXFP_MX line is not counted.
        AddInvoice("s", 1, Issued, ("QDBZ", 1));
        AddLine("XXFP_MX", "s", 1, 1, "详见销货清单", 100);
        AddLine("XXFP_XHQD", "s", 1, 1, "纸", 60);
        AddLine("XXFP_XHQD", "s", 1, 2, "笔", 30);
        AddLine("XXFP_XHQD", "s", 1, 3, "夹", 10);
        SBInvoice invoice = December(ConnectedInvoice(), 0);
        invoice.MoveToPos(1);
        Assert.Equal(1, invoice.ListFlag);
        Assert.Equal(3, invoice.DetailCount);
        invoice.GetDetails(3);
        Assert.Equal("夹", invoice.Wares_WareName);
        Assert.Equal(10.0, invoice.Wares_Amount);
    }

    [Fact]
    public void A_multi_rate_invoice_has_rate_1002()
    {
        // A NULL SLV marks several rates.
        AddInvoice("s", 1, Issued, ("SLV", null));
        SBInvoice invoice = December(ConnectedInvoice(), 0);
        invoice.MoveToPos(1);
        Assert.Equal(1002, invoice.TaxRate);
    }

    [Fact]
    public void A_freight_invoice_maps_its_parties_and_lines_from_the_reused_columns()
    {
        // Each column holds its own name, so each asserted property shows the column it read;
        // YSHWXX is Base64 of GBK.
        AddInvoice("f", 77, Issued, Named("GFSH", "GFMC", "XFMC", "XFSH", "CM", "GFDZDH", "TYDH", "XFDZDH", "XFYHZH", "JQBH", "QYD",
            "YYZZH", "GFYHZH", "HYBM").Concat(new (string, object)[] { ("SLV", 0.09), ("HJSE", 9.0),
            ("YSHWXX", Convert.ToBase64String(Gbk.GetBytes("钢材"))) }).ToArray());
        Insert("XXFP_MX", ("FPZL", "f"), ("FPDM", TypeCode), ("FPHM", 77), ("SPMC", "运费"), ("JE", 100.0));
        SBInvoice invoice = December(ConnectedInvoice(), 11);
        invoice.MoveToPos(1);
        Assert.Equal(new[] { "GFSH", "GFMC", "XFMC", "XFSH", "CM", "GFDZDH", "TYDH", "XFDZDH", "XFYHZH", "JQBH", "QYD", "YYZZH", "GFYHZH", "HYBM", "钢材" },
            new[] { invoice.DraweeTaxCode, invoice.DraweeName, invoice.CarrierName, invoice.CarrierTaxCode, invoice.ReceiverTaxCode,
                invoice.ReceiverName, invoice.DeliverTaxCode, invoice.DeliverName, invoice.Stations, invoice.Machine, invoice.CargoNumber,
                invoice.CargoLoad, invoice.SWJGMC_HY, invoice.SWJGDM_HY, invoice.CargoDescription });
        // SLV 0.09 gives Rate 9, and HJSE 9.0 gives TaxHY 9.0.
        Assert.Equal(new[] { 100.0, 9, 9.0, 1 }, new[] { invoice.AmountHY, invoice.Rate, invoice.TaxHY, invoice.DetailCount });
        invoice.GetDetails(1);
        Assert.Equal("运费", invoice.ItemName);
        Assert.Equal(100.0, invoice.ItemPrice);
    }

    [Fact]
    public void A_vehicle_invoice_maps_its_fields_from_the_reused_columns()
    {
        string[] columns = { "JQBH", "GFMC", "GFSH", "SCCJMC", "XSBM", "GFDZDH", "XFDZ", "KHYHMC", "CM", "TYDH", "QYD", "ZHD", "XHD", "XFMC",
            "XFSH", "XFDZDH", "XFDH", "XFYHZH", "KHYHZH", "HYBM", "GFYHZH", "YYZZH", "MDD" };
        AddInvoice("j", 88, Issued, Named(columns));
        SBInvoice invoice = December(ConnectedInvoice(), 12);
        invoice.MoveToPos(1);
        Assert.Equal(columns, new[] { invoice.JQBH_JDC, invoice.GFMC_JDC, invoice.GFNSRSBH_JDC, invoice.SCCJMC_JDC, invoice.SFZHM_JDC,
            invoice.CLLX_JDC, invoice.CPXH_JDC, invoice.CD_JDC, invoice.HGZH_JDC, invoice.JKZMSH_JDC, invoice.SJDH_JDC, invoice.FDJHM_JDC,
            invoice.CJHM_JDC, invoice.XHDWMC_JDC, invoice.NSRSBH_JDC, invoice.DZ_JDC, invoice.DH_JDC, invoice.KHYHMC_JDC, invoice.ZH_JDC,
            invoice.SWJGDM_JDC, invoice.SWJGMC_JDC, invoice.DW_JDC, invoice.XCRS_JDC });
        // JSHJ 113 is HJJE 100 plus HJSE 13.
        Assert.Equal(new[] { 113.0, 13.0, 13, 0 }, new[] { invoice.JSHJ_JDC, invoice.HJSE_JDC, invoice.SLV_JDC, invoice.DetailCount });
    }

    [Fact]
    public void Edition_SBZJJKA6_masks_money_and_sends_buyer_tax_codes_as_base64()
    {
        const long mask = 0x1234;
        UseEdition("SBZJJKA6");
        AddInvoice("s", 1, Issued, ("HJJE", 12.34), ("HJSE", 1.6), ("SLV", null));
        AddLine("XXFP_MX", "s", 1, 1, "纸", 12.34);
        SBInvoice invoice = ConnectedInvoice();
        // A fixed mask makes the expected values computable; the field name must match
        // SBInvoice's.
        typeof(SBInvoice).GetField("moneyElement", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(invoice, mask);
        December(invoice, 0).MoveToPos(1);
        string buyer = Convert.ToBase64String(Gbk.GetBytes("91110000000000001A"));
        // Money goes as cents XOR the mask: 12.34 gives 1234 ^ 0x1234 and 1.6 gives 160 ^ 0x1234;
        // a NULL SLV gives -1 here, not 1002.
        Assert.Equal(new[] { 1234 ^ mask, 160 ^ mask, -1 }, new[] { (long)invoice.Amount, (long)invoice.Tax, invoice.TaxRate });
        Assert.Equal(buyer, invoice.BuyTaxCode);
        invoice.GetDetails(1);
        Assert.Equal(1234 ^ mask, (long)invoice.Wares_Amount);
        invoice.XMLDataOut("s", "20261201", "20261231");
        XmlDocument xml = Xml(invoice.InvoiceDataStream);
        Assert.Equal((1234 ^ mask).ToString(), Text(xml, "//SB_FWSKKP_FPXX_HJJE"));
        Assert.Equal(buyer, Text(xml, "//SB_FWSKKP_FPXX_GFSBH"));
    }

    private XmlDocument State()
    {
        SBInvoice invoice = ConnectedInvoice();
        invoice.StateQuery();
        return Xml(invoice.Memo);
    }

    [Fact]
    public void StateQuery_puts_the_card_state_XML_in_Memo()
    {
        XmlDocument state = State();
        // Bkpjlx 0 for the main machine and Fkpjsm 2, its number; Bspdcbbh and Bspbh are the two
        // parts of InvControlBSNum.
        Assert.Equal(new[] { TaxCode, "0", "2", "661234567890", "539900000001", "5301", "2.05" },
            new[] { "Nsdjh", "Bkpjlx", "Fkpjsm", "Jspbh", "Bspbh", "Bspdcbbh", "Qdcxbbh" }.Select(e => Text(state, "/Jssbztcx/Jssbxx/" + e)));
        // "2026-12-01 09:30:00" gives 202612010930 and LockedDate "2026-11-02" gives 20261102.
        Assert.Equal(new[] { "99999.99", "202612010930", "20261102" },
            new[] { "Zyfpkpxe", "Sccbrq", "Ssrq" }.Select(e => Text(state, "/Jssbztcx/Zzszyptfp/" + e)));
        Assert.Equal("1", Text(state, "/Jssbztcx/Jdcxstyfp/Grfpxx"));
        // Kinds 11 and 51 hold no authorisation, so they get no section.
        Assert.Null(state.SelectSingleNode("/Jssbztcx/Hwysyzzszyfp"));
        Assert.Null(state.SelectSingleNode("/Jssbztcx/Dzfp"));

        // A machine whose regional format is the culture's own (yyyy/M/d) gives the same dates.
        CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
        state = State();
        // Jssbdqrq is the machine clock's day.
        Assert.Equal(new[] { DateTime.Now.ToString("yyyyMMdd"), "202612010930", "20261102" },
            new[] { "Jssbxx/Jssbdqrq", "Zzszyptfp/Sccbrq", "Zzszyptfp/Ssrq" }.Select(e => Text(state, "/Jssbztcx/" + e)));
    }

    [Fact]
    public void The_state_XML_follows_the_machine_the_DHYBZ_flag_and_the_control_numbers()
    {
        Card.StateInfo.IsMainMachine = 0;
        XmlDocument state = State();
        // A machine that is not the main one gives Bkpjlx 1 and Fkpjsm 0.
        Assert.Equal(new[] { "1", "0" }, Texts(state, "/Jssbztcx/Jssbxx/Bkpjlx | /Jssbztcx/Jssbxx/Fkpjsm"));

        Card.StateInfo.IsMainMachine = 1;
        Card.SQInfo.DHYBZ = "Y";
        Card.InvControlNum = "87123456";
        Card.InvControlBSNum = "539900000001";
        state = State();
        // With DHYBZ Y, Fkpjsm is 0 although the machine is 2, and 87123456 gives W123456; a BS
        // number without a comma gives empty Bspbh and Bspdcbbh.
        Assert.Equal(new[] { "0", "0", "W123456", "", "" },
            Texts(state, "/Jssbztcx/Jssbxx/*[self::Bkpjlx or self::Fkpjsm or self::Jspbh or self::Bspbh or self::Bspdcbbh]"));

        Card.InvControlNum = string.Empty;
        Card.InvControlBSNum = "5301,539900000001";
        state = State();
        // An empty InvControlNum empties Bspbh too, though InvControlBSNum still has its comma.
        Assert.Equal(new[] { "", "" }, Texts(state, "/Jssbztcx/Jssbxx/Jspbh | /Jssbztcx/Jssbxx/Bspbh"));
    }

    [Fact]
    public void The_state_XML_has_a_section_for_each_enabled_kind()
    {
        Card.SQInfo.PZSQType = new[] { InvoiceType.transportation, InvoiceType.Electronic }
            .Select(kind => new PZSQType { invType = kind, InvAmountLimit = 5000, OffLineAmoutLimit = 20000 }).ToList();
        Card.StateInfo.InvTypeInfo = new[] { 11, 51 }.Select(kind => new InvTypeInfo { InvType = kind, IsLockTime = 1,
            LastRepDate = "2026-12-01 09:30:00", LockedDate = "2026-11-02", NextRepDate = "2026-12-15" }).ToList();
        XmlDocument state = State();
        Assert.Equal(new[] { "Jssbxx", "Hwysyzzszyfp", "Dzfp" }, state.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
        Assert.Equal(new[] { "1", "20000.00", "5000.00", "20261102", "202612010930", "20261215" },
            new[] { "Sfdssq", "Lxxe", "Dzkpxe", "Ssrq", "Scbsrq", "Csqsrq" }.Select(e => Text(state, "/Jssbztcx/Hwysyzzszyfp/" + e)));
        // The electronic section writes Lxxe without decimals but Dzkpxe with two.
        Assert.Equal(new[] { "1", "20000", "5000.00" }, new[] { "Sfdssq", "Lxxe", "Dzkpxe" }.Select(e => Text(state, "/Jssbztcx/Dzfp/" + e)));

        CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
        Assert.Equal(new[] { "20261102", "202612010930", "20261215" },
            new[] { "Ssrq", "Scbsrq", "Csqsrq" }.Select(e => Text(State(), "/Jssbztcx/Dzfp/" + e)));

        // Without the electronic kind's report dates, its section has none.
        Card.StateInfo.InvTypeInfo.RemoveAll(info => info.InvType == 51);
        // The elements stay, empty, so Text gives "" rather than null.
        Assert.Equal(new[] { "", "", "" }, new[] { "Ssrq", "Scbsrq", "Csqsrq" }.Select(e => Text(State(), "/Jssbztcx/Dzfp/" + e)));
    }

    [Fact]
    public void TaxDataOut_shows_the_export_login_only_for_the_right_check()
    {
        string check = Convert.ToBase64String(Gbk.GetBytes("AISINOSBZJJK"));
        SBInvoice invoice = new SBInvoice();
        invoice.TaxDataOut(check);
        // Without a connection the answer is 1100 whatever the check string.
        Assert.Equal(1100, invoice.RetCode);

        invoice = ConnectedInvoice();
        invoice.TaxDataOut(Convert.ToBase64String(Gbk.GetBytes("SBZJJK")));
        Assert.Equal(4001, invoice.RetCode);

        string shown = null;
        // A Windows Forms timer ticks on this thread's message loop, which the modal login runs,
        // so it can close the form and let TaxDataOut return.
        using (Timer closer = new Timer { Interval = 200 })
        {
            closer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown = form.GetType().FullName;
                    form.Close();
                }
            };
            closer.Start();
            invoice.TaxDataOut(check);
        }
        Assert.Equal(1, invoice.RetCode);
        Assert.Equal("BSDC.BSLoginForm", shown);
    }

    [Fact]
    public void XMLDataOut_writes_detail_lines_under_SPMX_and_list_lines_under_SPQD()
    {
        AddInvoice("s", 1234, Issued, ("QDBZ", 1));
        AddInvoice("s", 1, "2026-11-30 10:30:00");
        AddLine("XXFP_MX", "s", 1234, 1, "详见销货清单", 100);
        AddLine("XXFP_XHQD", "s", 1234, 2, "笔", 40);
        // Inserted as order 2 then 1; the XML lists order 1 first.
        AddLine("XXFP_XHQD", "s", 1234, 1, "纸", 60);
        SBInvoice invoice = ConnectedInvoice();
        invoice.XMLDataOut("s", "20261201", "20261231");
        XmlDocument xml = Xml(invoice.InvoiceDataStream);
        // The November 30 invoice is outside the range, so INVCOUNT is 1; FPHM is written
        // unpadded.
        Assert.Equal(new[] { TaxCode, "2", "SX000", "1", "1234", Issued },
            new[] { "SB_FWSKKP_BTXX_NSRSBH", "SB_FWSKKP_BTXX_MACHINE", "SB_FWSKKP_CXXX_ERRCODE", "SB_FWSKKP_CXXX_INVCOUNT",
                "SB_FWSKKKP_FPXX_FPHM", "SB_FWSKKP_FPXX_KPRQ" }.Select(e => Text(xml, "//" + e)));
        Assert.Equal(new[] { "详见销货清单" }, Texts(xml, "//SB_FWSKKP_FPXX_SPMX/SB_FWSKKP_FPXX_SPMX_MXXX/SB_FWSKKP_FPXX_SPMX_MXXX_SPMC"));
        Assert.Equal(new[] { "纸", "笔" }, Texts(xml, "//SB_FWSKKP_FPXX_SPQD/SB_FWSKKP_FPXX_SPQD_QDXX/SB_FWSKKP_FPXX_SPQD_QDXX_SPMC"));

        // Once disconnected, the export fails and leaves no earlier stream behind.
        invoice.DisconnectKP();
        invoice.XMLDataOut("s", "20261201", "20261231");
        // The stream is emptied, not left from the previous export.
        Assert.Equal(string.Empty, invoice.InvoiceDataStream);
    }

    [Fact]
    public void XMLDataOut_writes_freight_and_vehicle_invoices_in_their_own_layout()
    {
        AddInvoice("f", 77, Issued, ("SLV", 0.09), ("CM", "收货人识别号"));
        Insert("XXFP_MX", ("FPZL", "f"), ("FPDM", TypeCode), ("FPHM", 77), ("SPMC", "运费"), ("JE", 100.0));
        AddInvoice("j", 88, Issued, ("GFDZDH", "轿车"));
        SBInvoice invoice = ConnectedInvoice();
        invoice.XMLDataOut("f", "20261201", "20261231");
        XmlDocument xml = Xml(invoice.InvoiceDataStream);
        // For freight, CM feeds SHRSBH and SLV 0.09 is written as 9; for vehicles GFDZDH feeds
        // CLLX and JSHJ is 100 plus 13.
        Assert.Equal(new[] { "收货人识别号", "运费", "9" },
            new[] { "SB_FWSKKP_FPXX_SHRSBH", "SB_FWSKKP_FPXX_SPMX_MXXX_FYXMMC", "SB_FWSKKP_FPXX_SLV" }.Select(e => Text(xml, "//" + e)));
        invoice.XMLDataOut("j", "20261201", "20261231");
        xml = Xml(invoice.InvoiceDataStream);
        Assert.Equal(new[] { "轿车", "113" }, new[] { "SB_FWSKKP_FPXX_CLLX", "SB_FWSKKP_FPXX_JSHJ" }.Select(e => Text(xml, "//" + e)));
    }

    /// <summary>
    /// A two-letter kind, an unknown letter, a date not eight long, month 13, day 32 and a start
    /// after the end; each leaves INVCOUNT empty and no FPXX.
    /// </summary>
    [Theory]
    [InlineData("ss", "20261201", "20261231", "SX011")]
    [InlineData("x", "20261201", "20261231", "SX012")]
    [InlineData("s", "2026121", "20261231", "SX021")]
    [InlineData("s", "20261201", "2026123", "SX023")]
    [InlineData("s", "20261301", "20261231", "SX022")]
    [InlineData("s", "20261201", "20261232", "SX024")]
    [InlineData("s", "20261231", "20261201", "SX025")]
    public void XMLDataOut_reports_bad_input_in_the_XML(string kind, string start, string end, string errCode)
    {
        AddInvoice("s", 1, Issued);
        SBInvoice invoice = ConnectedInvoice();
        invoice.XMLDataOut(kind, start, end);
        XmlDocument xml = Xml(invoice.InvoiceDataStream);
        Assert.Equal(new[] { errCode, "" }, Texts(xml, "//SB_FWSKKP_CXXX_ERRCODE | //SB_FWSKKP_CXXX_INVCOUNT"));
        Assert.Null(xml.SelectSingleNode("//SB_FWSKKP_FPXX"));
    }

    [Fact]
    public void Decrypt_refuses_without_a_connection_and_refuses_every_token()
    {
        SBInvoice invoice = new SBInvoice();
        // Without a connection the answer is 1100 whatever the token.
        invoice.Decrypt("s", 1, "41", "token");
        Assert.Equal(1100, invoice.RetCode);

        invoice = ConnectedInvoice();
        invoice.Decrypt("s", 1, "41", Convert.ToBase64String(new byte[8]));
        Assert.Equal(3001, invoice.RetCode);
        Assert.Equal(string.Empty, invoice.DecryptedString);
    }
}
