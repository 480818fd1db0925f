/*
 * Builds an XML status report for a tax card and returns it as a string, or returns an empty
 * string when no card can be obtained. The one static method reads the card's TaxStateInfo, its
 * SQInfo authorisation data and a few card calls, turns numeric flags into "0"/"1" strings and
 * formats amounts and dates. It then writes the Jssbxx section under the Jssbztcx root and appends
 * up to four invoice-type sections, one for each QYLX flag that is set. Per-type limits from
 * SQInfo.PZSQType and per-type flags from InvTypeInfo are gathered once, before any section is
 * written, and shared by those sections. The static logger must be assigned before the method
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Aisino.Framework.Plugin.Core;
using Aisino.FTaxBase;
using System.Xml;


/// <summary>
/// Holds only static members and its constructor does nothing, so callers use the class name and no
/// instance state exists.
/// </summary>
public class Ztcx
{

    /// <summary>
    /// Must be assigned before XMLDataOutJSPStateQuery is called, because the method logs through
    /// it at its first line and again between sections without testing it for null.
    /// </summary>
    public static log4net.ILog loger;

	public Ztcx()
	{
	}

    /// <summary>
    /// 获取金税盘状态的XML, 1.3.1版本
    /// </summary>
    /// <param name="taxCard"></param>
    /// <returns>返回的xml内容</returns>
    public static string XMLDataOutJSPStateQuery(TaxCard taxCard = null)
    {
        // The logging call comes before the card is obtained, so an unassigned logger stops the
        // method before any card access.
        loger.Info("[申报组件接口-状态查询 ----------------日志配置完成---------------");

        // A caller may pass its own card, or omit the argument and let the factory supply one.
        if (taxCard == null)
        {
            taxCard = TaxCardFactory.CreateTaxCard();
        }

        // When the factory also yields no card, the caller gets an empty string instead of XML and
        // must treat that as "no status".
        if (taxCard == null)
        {
            return string.Empty;
        }

        // Flags, versions, capacity, limits and per-type entries come from this one TaxStateInfo
        // object; dates and remaining offline amounts need separate calls on taxCard.
        TaxStateInfo taxStateInfo = taxCard.StateInfo;

        string nsrsbh = taxStateInfo.TaxCode;    // 纳税人识别号

        //开票类型0:独立开票，要求提供开票数额,1:汇总开票
        string sfkpjsm = string.Empty;
        //分开票机省码0:独立开票，非0（如果独立开票则选择省码最后一位）
        string kpjsm = string.Empty;

        // The mapping is inverted against the flag: a nonzero IsMainMachine gives Bkpjlx "0" and
        // Fkpjsm the machine number, while zero gives Bkpjlx "1" and Fkpjsm "0".
        if (taxStateInfo.IsMainMachine != 0)
        {
            sfkpjsm = "0";
            kpjsm = taxStateInfo.MachineNumber.ToString();
        }
        else
        {
            sfkpjsm = "1";
            kpjsm = "0";
        }

        // DHYBZ equal to "Y" or "Z" overrides the branch above, forcing Fkpjsm to "0" even when a
        // machine number was set.
        if (taxCard.SQInfo.DHYBZ.Equals("Y") || taxCard.SQInfo.DHYBZ.Equals("Z"))
        {
            kpjsm = "0";
        }

        //当前金税盘开票的IC卡号
        string jspkph = taxStateInfo.ICCardNo.ToString();

        //申报日期
        string sbrq = taxCard.GetCardClock().ToString("yyyyMMdd");

        //是否有未上传的扣税报税证明或未报送的代开申报数据 0:否,1:是
        string fpsfyw = string.Empty;
        // Also inverted: IsInvEmpty 0 writes Fpsfyw "1", and any other value writes "0".
        if (taxStateInfo.IsInvEmpty == 0)
        {
            fpsfyw = "1";
        }
        else
        {
            fpsfyw = "0";
        }

        //上次期末上传月份
        string scjzny = taxCard.SQInfo.LXSSQ.ToString();
        //离线上限日期
        string lxsxrq = taxCard.SQInfo.LXKPTIME.ToString();

        // 应该是金税盘的(版本号 + 编译版本号)
        string qdcxbbh = taxStateInfo.MajorVersion.ToString() + "." + taxStateInfo.MinorVersion.ToString("D2");

        // 底层控件的版本
        string dccxbbh = taxStateInfo.DriverVersion;
        // 金税盘编号
        string jspbh = string.Empty;
        {
            // RetCode is tested right after this call; a nonzero code leaves Jspbh as an empty
            // element.
            string temp = taxCard.GetInvControlNum();
            if (taxCard.RetCode == 0)
            {
                // A 12-character value is used unchanged. Any other value that starts with "87"
                // has those two characters replaced by "W", so a 14-character value becomes "W"
                // plus its last 12 characters. Anything else is used unchanged.
                if (temp.Length == 12)
                {
                    jspbh = temp;
                }
                else if (temp.Substring(0, 2).Equals("87"))
                {
                    jspbh = "W" + temp.Substring(2, temp.Length - 2);
                }
                else
                {
                    jspbh = temp;
                }
            }
        }


        //备税盘编号
        string bspbh = string.Empty;
        //备税盘底层编号
        string bspdcbh = string.Empty;
        // No card call comes between this test and the one above, so it reads the same RetCode;
        // the backup numbers are only fetched when the control number was read successfully.
        if(taxCard.RetCode == 0)
        {
            string[] bsinfo = taxCard.GetInvControlBSNum().Split(',');
            // Only a result of exactly two comma-separated parts is used. Part 0 goes to Bspdcbbh
            // and part 1 to Bspbh. One part, or three or more, leaves both elements empty.
            if (bsinfo.Length == 2)
            {
                bspbh = bsinfo[1];
                bspdcbh = bsinfo[0];
            }
        }
       
        //是否汇总申请进销存信息：1—是，0—否
        string hzfwsq = string.Empty;
        // Any nonzero CompanyType gives Hzfwsq "1"; only zero gives "0".
        if (taxStateInfo.CompanyType == 0)
        {
            hzfwsq = "0";
        }
        else
        {
            hzfwsq = "1";
        }

        //是否附需申请进销存信息：1—是，0—否
        string sffxsq = string.Empty;
        // Same rule for ICAuthInfo: zero writes Fxsqxx "0", and any other value writes "1".
        if (taxStateInfo.ICAuthInfo == 0)
        {
            sffxsq = "0";
        }
        else
        {
            sffxsq = "1";
        }

        //金税盘容量(MB)
        string bsprl = taxStateInfo.TBCapacity.ToString();


        // Every value for the Jssbxx section is computed by this point; the rest of this block
        // only creates elements.
        loger.Info("[申报组件接口-状态查询 ----- 开始构建金税盘状态查询XML--------");

        XmlDocument xmlDoc = new XmlDocument();
        // The declaration only labels the text as GBK; nothing is encoded here, because the method
        // returns a .NET string and the caller decides how it is written out.
        XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
        xmlDoc.PreserveWhitespace = false;
        xmlDoc.AppendChild(declaration);
        // Jssbztcx is the single root. Jssbxx and each optional invoice section are appended under
        // it in code order, so their order in the output is fixed.
        XmlElement rootElement = xmlDoc.CreateElement("Jssbztcx");
        xmlDoc.AppendChild(rootElement);


        // 节点一
        XmlElement nodeEssential = xmlDoc.CreateElement("Jssbxx");
        // This section is written whenever a card is available, whatever the QYLX flags say.
        rootElement.AppendChild(nodeEssential);

        
        // 编号
        XmlElement nsrsbhElement = xmlDoc.CreateElement("Nsdjh");
        // Nsdjh carries the TaxCode read from the state info.
        nsrsbhElement.InnerText = nsrsbh;
        nodeEssential.AppendChild(nsrsbhElement);
        //开票类型0:独立开票，要求提供开票数额,1:汇总开票
        XmlElement sfkpjsmElement = xmlDoc.CreateElement("Bkpjlx");
        sfkpjsmElement.InnerText = sfkpjsm;
        nodeEssential.AppendChild(sfkpjsmElement);

        //分开票机省码0:独立开票，非0（如果独立开票则选择省码最后一位）
        XmlElement kpjsmElement = xmlDoc.CreateElement("Fkpjsm");
        kpjsmElement.InnerText = kpjsm;
        nodeEssential.AppendChild(kpjsmElement);

        //当前金税盘开票的IC卡号
        XmlElement jspkphElement = xmlDoc.CreateElement("Dykpjh");
        jspkphElement.InnerText = jspkph;
        nodeEssential.AppendChild(jspkphElement);
        //申报日期
        XmlElement sbrqElement = xmlDoc.CreateElement("Jssbdqrq");
        sbrqElement.InnerText = sbrq;
        nodeEssential.AppendChild(sbrqElement);
        //是否有未上传的扣税报税证明或未报送的代开申报数据 0:否,1:是
        XmlElement fpsfywElement = xmlDoc.CreateElement("Fpsfyw");
        fpsfywElement.InnerText = fpsfyw;
        nodeEssential.AppendChild(fpsfywElement);
        //上次期末上传月份
        XmlElement scjznyElement = xmlDoc.CreateElement("Scjzrq");
        scjznyElement.InnerText = scjzny;
        nodeEssential.AppendChild(scjznyElement);
        //离线上限日期
        XmlElement lxsxrqElement = xmlDoc.CreateElement("Lxsx");
        lxsxrqElement.InnerText = lxsxrq;
        nodeEssential.AppendChild(lxsxrqElement);
        //清单生成程序版本号
        XmlElement qdcxbbhElement = xmlDoc.CreateElement("Qdcxbbh");
        qdcxbbhElement.InnerText = qdcxbbh;
        nodeEssential.AppendChild(qdcxbbhElement);
        //底层程序版本号
        XmlElement dccxbbhElement = xmlDoc.CreateElement("Dccxbbh");
        dccxbbhElement.InnerText = dccxbbh;
        nodeEssential.AppendChild(dccxbbhElement);
        //金税盘编号
        XmlElement jspbhElement = xmlDoc.CreateElement("Jspbh");
        jspbhElement.InnerText = jspbh;
        nodeEssential.AppendChild(jspbhElement);
        //备税盘编号
        XmlElement BspbhElement = xmlDoc.CreateElement("Bspbh");
        BspbhElement.InnerText = bspbh;
        nodeEssential.AppendChild(BspbhElement);
        //备税盘底层编号
        XmlElement bsppdcbhElement = xmlDoc.CreateElement("Bspdcbbh");
        bsppdcbhElement.InnerText = bspdcbh;
        nodeEssential.AppendChild(bsppdcbhElement);
        //是否汇总申请进销存信息：1—是，0—否
        XmlElement hzfwsqElement=xmlDoc.CreateElement("Hzfwsq");
        hzfwsqElement.InnerText = hzfwsq;
        nodeEssential.AppendChild(hzfwsqElement);
        //是否附需申请进销存信息：1—是，0—否
        XmlElement sffxsqElement=xmlDoc.CreateElement("Fxsqxx");
        sffxsqElement.InnerText = sffxsq;
        nodeEssential.AppendChild(sffxsqElement);
        //金税盘容量(MB)
        XmlElement bsprlElement=xmlDoc.CreateElement("Bsprl");
        bsprlElement.InnerText = bsprl;
        nodeEssential.AppendChild(bsprlElement);

        // These limit strings stay empty unless a PZSQType entry of the matching invoice type
        // exists, so a missing entry gives an empty element in the later sections, not a missing
        // one.
        List<PZSQType> pzsqInfo = taxCard.SQInfo.PZSQType;
        string zyfp_dzkpxe = string.Empty;
        string zyfp_kpxe = string.Empty;
        string ptfp_dzkpxe = string.Empty;
        string ptfp_kpxe = string.Empty;
        string hyfp_dzkpxe = string.Empty;
        string jdcxs_dzkpxe = string.Empty;
        string jdcxs_kpxe = string.Empty;
        string jdcxs_yljkpxe = string.Empty;
        string jdcxs_yljtpxe = string.Empty;
        string dzfp_dzkpxe = string.Empty;

        // A null PZSQType list is tolerated here, and every limit is then left empty.
        if (pzsqInfo != null)
        {
            foreach (PZSQType item in pzsqInfo)
            {
               // Each type is tested with its own if. When the list has two entries of the same
               // type, the later one overwrites the earlier.
               if (item.invType == InvoiceType.Special)
                {
                    zyfp_dzkpxe = item.OffLineAmoutLimit.ToString("0.00");
                    // The issuing limit for special invoices comes from InvLimit, not from the
                    // PZSQType entry. A positive limit is lowered by one cent, so 100000 becomes
                    // "99999.99". Zero or a negative value is printed as it is, so 0 gives "0.00".
                    if (taxStateInfo.InvLimit > 0)
                    {
                        zyfp_kpxe = (taxStateInfo.InvLimit - 0.01).ToString("0.00");
                    }
                    else
                    {
                        zyfp_kpxe = taxStateInfo.InvLimit.ToString("0.00");
                    }
                }
               if (item.invType == InvoiceType.Common)
                {
                    ptfp_dzkpxe = item.OffLineAmoutLimit.ToString("0.00");
                    // Unlike the special type, the common type takes its issuing limit straight
                    // from the entry's InvAmountLimit.
                    ptfp_kpxe = item.InvAmountLimit.ToString("0.00");
                }
                if (item.invType == InvoiceType.transportation)
                {
                    hyfp_dzkpxe = item.OffLineAmoutLimit.ToString("0.00");
                }
                if (item.invType == InvoiceType.vehicle)
                {
                    // The four vehicle amounts use plain ToString with no "0.00" pattern, so 50000
                    // prints as "50000" and 1234.5 as "1234.5", not with two fixed decimals like
                    // the other types.
                    jdcxs_dzkpxe = item.OffLineAmoutLimit.ToString();
                    jdcxs_kpxe = item.InvAmountLimit.ToString();
                    jdcxs_yljkpxe = item.MonthAmountLimit.ToString();
                    jdcxs_yljtpxe = item.ReturnAmountLimit.ToString();
                   
                }
                if (item.invType == InvoiceType.Electronic)
                {
                    // The electronic offline limit is also unformatted, while the electronic
                    // single-invoice limit read later uses "0.00".
                    dzfp_dzkpxe = item.OffLineAmoutLimit.ToString();
                } 
            }
        }
        // Per-type flags for InvType codes 11, 12 and 51 feed the Hwysyzzszyfp, Jdcxstyfp and Dzfp
        // sections in turn. A code with no entry leaves its four flags empty.
        string invllxx_HyThfpxx = string.Empty;
        string invllxx_HyGrfpxx = string.Empty;
        string invllxx_HyBscgbz = string.Empty;
        string invllxx_HyBszl = string.Empty;
        string invllxx_JdcThfpxx = string.Empty;
        string invllxx_JdcGrfpxx = string.Empty;
        string invllxx_JdcBscgbz = string.Empty;
        string invllxx_JdcBszl = string.Empty;
        string invllxx_DzThfpxx = string.Empty;
        string invllxx_DzGrfpxx = string.Empty;
        string invllxx_DzBscgbz = string.Empty;
        string invllxx_DzBszl = string.Empty;
        if (taxStateInfo.InvTypeInfo != null)
        {
            foreach (InvTypeInfo item in taxStateInfo.InvTypeInfo)
            {
                if (item.InvType == 11)
                {
                    // Any nonzero value becomes "1" and only zero becomes "0"; the same rule holds
                    // for all twelve flags in this loop.
                    invllxx_HyThfpxx = item.JSPRetInv == 0 ? "0" : "1";
                    invllxx_HyGrfpxx = item.JSPBuyInv == 0 ? "0" : "1";
                    invllxx_HyBscgbz = item.JSPRepDone == 0 ? "0" : "1";
                    invllxx_HyBszl = item.JSPRepInfo == 0 ? "0" : "1";
                }
                if (item.InvType == 12)
                {
                    invllxx_JdcThfpxx = item.JSPRetInv == 0 ? "0" : "1";
                    invllxx_JdcGrfpxx = item.JSPBuyInv == 0 ? "0" : "1";
                    invllxx_JdcBscgbz = item.JSPRepDone == 0 ? "0" : "1";
                    invllxx_JdcBszl = item.JSPRepInfo == 0 ? "0" : "1";
                }
                if (item.InvType == 51)
                {
                    invllxx_DzThfpxx = item.JSPRetInv == 0 ? "0" : "1";
                    invllxx_DzGrfpxx = item.JSPBuyInv == 0 ? "0" : "1";
                    invllxx_DzBscgbz = item.JSPRepDone == 0 ? "0" : "1";
                    invllxx_DzBszl = item.JSPRepInfo == 0 ? "0" : "1";
                }
            }
        }
        // The sections below are independent: a card with several QYLX flags set gets several
        // sections, and a card with none gets only Jssbxx.
        loger.Info("[申报组件接口-状态查询 ----- 开始构增值税专用发票及增值税普通发票--------");
        //节点二
        if (taxCard.QYLX.ISZYFP || taxCard.QYLX.ISPTFP)
        {
            //是否到了抄报时间0－没有，1－有
            string sfdcsq = string.Empty;
            //是否到了锁死时间0－没有，1－有
            string sfdssq = string.Empty;
            //待上报金额剩余元终端能开具的专票金额减开具专票金额
            string zyplsye = string.Empty;
            //待上报金额剩余元终端能开具的普票金额减开具普票金额
            string ptplsye = string.Empty;
            //上上次日期
            string ssrq = string.Empty;
            //上次抄报日期
            string scbrq = string.Empty;
            //抄报清税日期
            string cbqsrq = string.Empty;
            //发票种类
            string bszl = string.Empty;
            //备抄报成功1-是，0-否
            string bscgbz = string.Empty;
            ///购票状态0－不能领票1-可以领票
            string jspsjl = string.Empty;
            //退票状态0-不能退票1-可以退票
            string jspsjl1 = string.Empty;


            // These two flags come from card-level fields, whereas the later sections read
            // IsRepTime and IsLockTime from their own InvTypeInfo entry.
            if (taxStateInfo.IsRepReached == 0)
            {
                sfdcsq = "0";
            }
            else
            {
                sfdcsq = "1";
            }

            if (taxStateInfo.IsLockReached == 0)
            {
                sfdssq = "0";
            }
            else
            {
                sfdssq = "1";
            }

            // Only a three-element result is used, and then only its middle date, which becomes
            // Ssrq; a null list or another count leaves Ssrq empty.
            List<string> cscwlist = taxCard.GetCSDate(0);

            
            if (cscwlist != null)
            {
                if (cscwlist.Count == 3)
                {
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException when the text is not a date.
                    ssrq = System.Convert.ToDateTime(cscwlist[1]).ToString("yyyyMMdd");
                }
            }

            // Sccbrq has minute precision: yyyyMMddHHmm.
            scbrq = taxCard.LastRepDate.ToString("yyyyMMddHHmm");
            // RepDate keeps day precision, unlike the minute-precision LastRepDate above.
            cbqsrq = taxCard.RepDate.ToString("yyyyMMdd");
            if (taxCard.QYLX.ISZYFP)
            {
                double temp;
                OfflineInvAmount zyplxe = taxCard.GetOfflineInvAmout(InvoiceType.Special);
                // The remaining offline amount is the total less the amount already used; a total
                // of 50000 and a used amount of 12000.5 give "37999.50".
                temp = zyplxe.InvTotalAmount - zyplxe.InvAmount;
                zyplsye = temp.ToString("0.00");
            }
            // Each remaining amount is computed only when its own flag is set, so a card with only
            // ISPTFP leaves Zyfplxsyje empty.
            if (taxCard.QYLX.ISPTFP)
            {
                double temp;
                OfflineInvAmount ptplxe = taxCard.GetOfflineInvAmout(InvoiceType.Common);
                temp = ptplxe.InvTotalAmount - ptplxe.InvAmount;
                ptplsye = temp.ToString("0.00");

            }
            // These four flags are read from the card-level IC fields and shared by both special
            // and common invoices; the per-type flags gathered earlier are not used in this
            // section.
            bszl = taxStateInfo.ICRepInfo == 0 ? "0" : "1";
            bscgbz = taxStateInfo.ICRepDone == 0 ? "0" : "1";
            jspsjl = taxStateInfo.ICBuyInv == 0 ? "0" : "1";
            jspsjl1 = taxStateInfo.ICRetInv == 0 ? "0" : "1";

            XmlElement nodeZyplus_ptfpjbsj = xmlDoc.CreateElement("Zzszyptfp");
            rootElement.AppendChild(nodeZyplus_ptfpjbsj);

            //是否到了抄报时间0－没有，1－有
            XmlElement sfdcsqElement = xmlDoc.CreateElement("Sfdcsq");
            sfdcsqElement.InnerText = sfdcsq;
            nodeZyplus_ptfpjbsj.AppendChild(sfdcsqElement);
            //是否到了锁死时间0－没有，1－有
            XmlElement sfdssqElement = xmlDoc.CreateElement("Sfdssq");
            sfdssqElement.InnerText = sfdssq;
            nodeZyplus_ptfpjbsj.AppendChild(sfdssqElement);

            //增值税专用发票离线限额
            XmlElement zzszyplswelement = xmlDoc.CreateElement("Zyfplxxe");
            // The offline limits come from the PZSQType scan, so a card with no special entry
            // writes an empty Zyfplxxe even though this section is present.
            zzszyplswelement.InnerText = zyfp_dzkpxe;
            nodeZyplus_ptfpjbsj.AppendChild(zzszyplswelement);

            //增值税普通发票离线限额
            XmlElement zzszptwelement = xmlDoc.CreateElement("Ptfplxxe");
            zzszptwelement.InnerText = ptfp_dzkpxe;
            nodeZyplus_ptfpjbsj.AppendChild(zzszptwelement);

            //待上报金额剩余元
            XmlElement zyplsyeEelement = xmlDoc.CreateElement("Zyfplxsyje");
            zyplsyeEelement.InnerText = zyplsye;
            nodeZyplus_ptfpjbsj.AppendChild(zyplsyeEelement);
            //待上报金额剩余元
            XmlElement ptplsyeEelement = xmlDoc.CreateElement("Ptfplxsyje");
            ptplsyeEelement.InnerText = ptplsye;
            nodeZyplus_ptfpjbsj.AppendChild(ptplsyeEelement);

            // 增值税专用发票开具限额
            XmlElement zyfpkpxeEelement = xmlDoc.CreateElement("Zyfpkpxe");
            // This is the InvLimit value with one cent already taken off, not an authorisation
            // entry's amount.
            zyfpkpxeEelement.InnerText = zyfp_kpxe;
            nodeZyplus_ptfpjbsj.AppendChild(zyfpkpxeEelement);

            // 增值税普通发票开具限额
            XmlElement ptfpkpxeElement = xmlDoc.CreateElement("Ptfpkpxe");
            ptfpkpxeElement.InnerText = ptfp_kpxe;
            nodeZyplus_ptfpjbsj.AppendChild(ptfpkpxeElement);

            //上上次日期
            XmlElement ssrqEelement = xmlDoc.CreateElement("Ssrq");
            ssrqEelement.InnerText = ssrq;
            nodeZyplus_ptfpjbsj.AppendChild(ssrqEelement);
            //上次抄报日期
            XmlElement scbrqEelement = xmlDoc.CreateElement("Sccbrq");
            scbrqEelement.InnerText = scbrq;
            nodeZyplus_ptfpjbsj.AppendChild(scbrqEelement);
            //抄报清税日期
            XmlElement cbqsrqEelement = xmlDoc.CreateElement("Csqsrq");
            cbqsrqEelement.InnerText = cbqsrq;
            nodeZyplus_ptfpjbsj.AppendChild(cbqsrqEelement);

            //发票种类
            XmlElement bszlElement1 = xmlDoc.CreateElement("Bszl");
            bszlElement1.InnerText = bszl;
            nodeZyplus_ptfpjbsj.AppendChild(bszlElement1);
           
            //备抄报成功1-是，0-否
            XmlElement bscgbzElement1 = xmlDoc.CreateElement("Bscgbz");
            bscgbzElement1.InnerText = bscgbz;
            nodeZyplus_ptfpjbsj.AppendChild(bscgbzElement1);


            //购票状态0－不能领票1-可以领票
            XmlElement zzszpzlxEelement = xmlDoc.CreateElement("Grfpxx");
            zzszpzlxEelement.InnerText = jspsjl;
            nodeZyplus_ptfpjbsj.AppendChild(zzszpzlxEelement);
            //退票状态0-不能退票1-可以退票
            XmlElement ptzzsEelement = xmlDoc.CreateElement("Thfpxx");
            ptzzsEelement.InnerText = jspsjl1;
            nodeZyplus_ptfpjbsj.AppendChild(ptzzsEelement);
        }
        
        //节点三
        if (taxCard.QYLX.ISHY)
        {
            //是否抄报时间1为是0为否
            string sfdcsq = string.Empty;
            // 是否锁死0为否1为是
            string sfdssq = string.Empty;
            //离线剩余金额
            string wleje = string.Empty;
            //单张开票限额
            string wlsleje = string.Empty;
            //上上次日期
            string wlssrq = string.Empty;
            //上次抄报日期
            string wlscbrq = string.Empty;
            //抄报清税日期
            string wlcbqsrq = string.Empty;

            int wllength = 0;
            // The loop scans every entry and keeps the IsRepTime of the last one with code 11.
            // When no such entry exists, the value stays 0 and Sfdcsq is "0".
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 11)
                {
                    wllength = taxStateInfo.InvTypeInfo[i].IsRepTime;
                }
            }
            if (wllength == 0)
            {
                sfdcsq = "0";
            }
            else
            {
                sfdcsq = "1";
            }
            // The counter is reset so that a missing type-11 entry gives a lock flag of "0" and
            // does not carry over the report flag.
            wllength = 0;
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 11)
                {
                    wllength = taxStateInfo.InvTypeInfo[i].IsLockTime;
                }
            }
            if (wllength == 0)
            {
                sfdssq = "0";
            }
            else
            {
                sfdssq = "1";
            }

            List<PZSQType> pzsqInfos = taxCard.SQInfo.PZSQType;
            // The last transportation entry's InvAmountLimit becomes Dzkpxe, and with no such
            // entry Dzkpxe stays empty.
            foreach (PZSQType item in pzsqInfos)
            {
                    if (item.invType == InvoiceType.transportation)
                {
                    wlsleje = item.InvAmountLimit.ToString("0.00");
                }
            }

            OfflineInvAmount wlcyjlx = taxCard.GetOfflineInvAmout(InvoiceType.transportation);
            // The same total-less-used rule as the special and common sections, formatted with two
            // decimals.
            double cyj = wlcyjlx.InvTotalAmount - wlcyjlx.InvAmount;
            wleje = cyj.ToString("0.00");

            string lockedDate = null; //上上次申报日期
            string lastRepDate = null; //上次申报日期
            string nextRepDate = null; //本次申报时日期
            // The three date strings are taken from the last type-11 entry. The Split calls
            // further down need all three to be present, so a card with ISHY set is expected to
            // carry a type-11 entry.
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 11)
                {
                    nextRepDate = taxStateInfo.InvTypeInfo[i].NextRepDate;
                }
            }
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 11)
                {
                    lockedDate = taxStateInfo.InvTypeInfo[i].LockedDate;
                }
            }
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 11)
                {
                    lastRepDate = taxStateInfo.InvTypeInfo[i].LastRepDate;
                }
            }
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)  //抄报清税日期
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 11)
                {
                    nextRepDate = taxStateInfo.InvTypeInfo[i].NextRepDate;
                }
            }
            // The text is expected as year-month-day separated by dashes. The first three parts
            // are joined, so yyyy-MM-dd becomes yyyyMMdd; any text after the day stays attached to
            // the third part.
            wlssrq = lockedDate.Split('-')[0] + lockedDate.Split('-')[1] + lockedDate.Split('-')[2];


            // Splitting on dash, space and colon turns yyyy-MM-dd HH:mm:ss into six parts. Only
            // the first five are joined, so the seconds are dropped and the result is
            // yyyyMMddHHmm, matching the minute precision of Sccbrq.
            wlscbrq = lastRepDate.Split('-', ' ', ':')[0] + lastRepDate.Split('-', ' ', ':')[1] + lastRepDate.Split('-', ' ', ':')[2]
                + lastRepDate.Split('-', ' ', ':')[3] + lastRepDate.Split('-', ' ', ':')[4];

            // Same dash rule as Ssrq; NextRepDate becomes the eight-digit Csqsrq.
            wlcbqsrq = nextRepDate.Split('-')[0] + nextRepDate.Split('-')[1] + nextRepDate.Split('-')[2];     //本次日期
            //行业增值税专用发票
            XmlElement nodeHyysyzzszyfp = xmlDoc.CreateElement("Hwysyzzszyfp");
            rootElement.AppendChild(nodeHyysyzzszyfp);

            //是否到了抄报时间0-未到，1-已到
            XmlElement sfdcsqElement = xmlDoc.CreateElement("Sfdcsq");
            sfdcsqElement.InnerText = sfdcsq;
            nodeHyysyzzszyfp.AppendChild(sfdcsqElement);
            //是否到了锁死时间
            XmlElement sfdssqElement = xmlDoc.CreateElement("Sfdssq");
            sfdssqElement.InnerText = sfdssq;
            nodeHyysyzzszyfp.AppendChild(sfdssqElement);

            // 离线限额
            XmlElement wlelement = xmlDoc.CreateElement("Lxxe");
            // The offline limit comes from the earlier PZSQType scan, while the single-invoice
            // limit below comes from this section's own scan.
            wlelement.InnerText = hyfp_dzkpxe;
            nodeHyysyzzszyfp.AppendChild(wlelement);

            // 离线剩余金额
            XmlElement wlselement = xmlDoc.CreateElement("Lxsyje");
            wlselement.InnerText = wleje;
            nodeHyysyzzszyfp.AppendChild(wlselement);

            // 单张开票限额
            XmlElement dzkpxwelement = xmlDoc.CreateElement("Dzkpxe");
            dzkpxwelement.InnerText = wlsleje;
            nodeHyysyzzszyfp.AppendChild(dzkpxwelement);
            //上上次日期
            XmlElement wlssrqEelement = xmlDoc.CreateElement("Ssrq");
            wlssrqEelement.InnerText = wlssrq;
            nodeHyysyzzszyfp.AppendChild(wlssrqEelement);
            //上次抄报日期
            XmlElement wlscbrqEelement = xmlDoc.CreateElement("Scbsrq");
            // This section names the last report date Scbsrq, whereas the special and common
            // section names it Sccbrq.
            wlscbrqEelement.InnerText = wlscbrq;
            nodeHyysyzzszyfp.AppendChild(wlscbrqEelement);
            //抄报清税日期
            XmlElement wlcbqsrqEelement = xmlDoc.CreateElement("Csqsrq");
            wlcbqsrqEelement.InnerText = wlcbqsrq;
            nodeHyysyzzszyfp.AppendChild(wlcbqsrqEelement);

            // 发票类型信息
            //发票种类
            XmlElement wlfpzlEelement = xmlDoc.CreateElement("Bszl");
            // These four elements reuse the type-11 flags gathered before any section was written.
            wlfpzlEelement.InnerText = invllxx_HyBszl;
            nodeHyysyzzszyfp.AppendChild(wlfpzlEelement);
            //是否抄报成功
            XmlElement wlscbzEelement = xmlDoc.CreateElement("Bscgbz");
            wlscbzEelement.InnerText = invllxx_HyBscgbz;
            nodeHyysyzzszyfp.AppendChild(wlscbzEelement);



            //当前库存是否使用购票0-不允许，1-允许
            XmlElement wlkcswhrgpclEelement = xmlDoc.CreateElement("Grfpxx");
            wlkcswhrgpclEelement.InnerText = invllxx_HyGrfpxx;
            nodeHyysyzzszyfp.AppendChild(wlkcswhrgpclEelement);
            //当前库存是否使用退票0-不允许，1-允许
            XmlElement wlkcswhrtpclEelement = xmlDoc.CreateElement("Thfpxx");
            wlkcswhrtpclEelement.InnerText = invllxx_HyThfpxx;
            nodeHyysyzzszyfp.AppendChild(wlkcswhrtpclEelement);
        }

        //节点四
        if (taxCard.QYLX.ISJDC)
        {
            //是否到抄报时间0-是1-否
            string sfdcsq = string.Empty;
            //是否锁死0为否1为是
            string sfdssq = string.Empty;
            ///机动车销售发票剩余离线限额
            string ssswjsle = string.Empty;
            //本月已开票金额
            string jdcxsdzkpxeo = string.Empty;
            //本月已开退票金额
            string jdcxsdzkpxet = string.Empty;
            //上上次日期
            string ssswjssrq = string.Empty;
            //上次抄报日期
            string ssswjscbrq = string.Empty;
            //抄报清税日期
            string ssswjcbqsrq = string.Empty;

            int wllength = 0;
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 12)
                {
                    wllength = taxStateInfo.InvTypeInfo[i].IsRepTime;
                }
            }
            if (wllength == 0)
            {
                sfdcsq = "0";
            }
            else
            {
                sfdcsq = "1";
            }
            wllength = 0;
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 12)
                {                    
                    wllength = taxStateInfo.InvTypeInfo[i].IsLockTime;
                }
            }
            if (wllength == 0)
            {
                sfdssq = "0";
            }
            else
            {
                sfdssq = "1";
            }

            //抄税信息栏
            List<InvoiceAmountType> wllist = taxCard.GetInvMonthAmount();
            // An empty month list writes "0" for both amounts. A non-empty list without a "12"
            // entry leaves both empty.
            if (wllist.Count == 0)
            {
                double wle = double.Parse("0");
                jdcxsdzkpxeo = wle.ToString();
                double wles = double.Parse("0");
                jdcxsdzkpxet = wles.ToString();
            }
            foreach (InvoiceAmountType invoiceAmount in taxCard.GetInvMonthAmount())
            {
                // The month entries carry the invoice type as a string, so the test is against
                // "12" and not the integer code.
                if (invoiceAmount.InvType == "12")
                {
                    // The amounts are parsed with double.Parse under the current culture and
                    // printed back unformatted, so "1500.50" comes out as "1500.5". Text that is
                    // not a number throws FormatException.
                    double wle = double.Parse(invoiceAmount.KPMoney);
                    jdcxsdzkpxeo = wle.ToString();
                    double wles = double.Parse(invoiceAmount.TPMoney);
                    jdcxsdzkpxet = wles.ToString();

                }
            }

            OfflineInvAmount wlcyjlx = taxCard.GetOfflineInvAmout(InvoiceType.vehicle);
            double cyj = wlcyjlx.InvTotalAmount - wlcyjlx.InvAmount;
            // Unlike the other sections, the remaining vehicle amount is printed without "0.00",
            // so 37999.5 stays "37999.5".
            ssswjsle = cyj.ToString();


            // The dates come from the last type-12 entry. The Split calls below expect all three
            // to be present when ISJDC is set.
            string lockedDate = null; //上上次申报日期
            string lastRepDate = null; //上次申报日期
            string nextRepDate = null; //本次申报时日期
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 12)
                {
                    lockedDate = taxStateInfo.InvTypeInfo[i].LockedDate;
                }
            }
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 12)
                {
                    lastRepDate = taxStateInfo.InvTypeInfo[i].LastRepDate;
                }
            }
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 12)
                {
                    nextRepDate = taxStateInfo.InvTypeInfo[i].NextRepDate;
                }
            }

            // The same joining rules as the transportation section apply: dash-separated dates
            // become yyyyMMdd, and the last report date becomes yyyyMMddHHmm without its seconds.
            ssswjssrq = lockedDate.Split('-')[0] + lockedDate.Split('-')[1] + lockedDate.Split('-')[2];

            ssswjscbrq = lastRepDate.Split('-', ' ', ':')[0] + lastRepDate.Split('-', ' ', ':')[1] + lastRepDate.Split('-', ' ', ':')[2] + lastRepDate.Split('-', ' ', ':')[3] + lastRepDate.Split('-', ' ', ':')[4];

            ssswjcbqsrq = nextRepDate.Split('-')[0] + nextRepDate.Split('-')[1] + nextRepDate.Split('-')[2];


            XmlElement nodeJdcxstyfp = xmlDoc.CreateElement("Jdcxstyfp");
            rootElement.AppendChild(nodeJdcxstyfp);

            //是否到抄报时间0-未达1-达
            XmlElement sfdcsqElement = xmlDoc.CreateElement("Sfdcsq");
            sfdcsqElement.InnerText = sfdcsq;
            nodeJdcxstyfp.AppendChild(sfdcsqElement);
            //是否到了锁死时间0-未到1-已到
            XmlElement sfdssqElement = xmlDoc.CreateElement("Sfdssq");
            sfdssqElement.InnerText = sfdssq;
            nodeJdcxstyfp.AppendChild(sfdssqElement);


            // 离线限额
            XmlElement ssswjelement = xmlDoc.CreateElement("Lxxe");
            ssswjelement.InnerText = jdcxs_dzkpxe;
            nodeJdcxstyfp.AppendChild(ssswjelement);
            //离线限额剩余
            XmlElement ssswjselement = xmlDoc.CreateElement("Lxsyje");
            ssswjselement.InnerText = ssswjsle;
            nodeJdcxstyfp.AppendChild(ssswjselement);

            // 单张开票限额
            XmlElement dzkpxeelement = xmlDoc.CreateElement("Dzkpxe");
            dzkpxeelement.InnerText = jdcxs_kpxe;
            nodeJdcxstyfp.AppendChild(dzkpxeelement);

            // 月累计开票限额
            XmlElement yljkpjelement = xmlDoc.CreateElement("Yljkpxx");
            // The month-cumulative issue and return limits exist only in this section and are the
            // unformatted values taken from the vehicle PZSQType entry.
            yljkpjelement.InnerText = jdcxs_yljkpxe;
            nodeJdcxstyfp.AppendChild(yljkpjelement);

            // 月累计退票限额
            XmlElement yljtpxxelement = xmlDoc.CreateElement("Yljtpxx");
            yljtpxxelement.InnerText = jdcxs_yljtpxe;
            nodeJdcxstyfp.AppendChild(yljtpxxelement);

            // 本月已开票金额
            XmlElement byykfpelement = xmlDoc.CreateElement("Byykfpje");
            // The amounts issued and returned this month are the parsed month totals from the "12"
            // entry, or "0" when the month list was empty.
            byykfpelement.InnerText = jdcxsdzkpxeo;
            nodeJdcxstyfp.AppendChild(byykfpelement);

            // 本月已开退票金额
            XmlElement byykfptpelement = xmlDoc.CreateElement("Byyktpje");
            byykfptpelement.InnerText = jdcxsdzkpxet;
            nodeJdcxstyfp.AppendChild(byykfptpelement);

            //上上次日期
            XmlElement ssswjssrqEelement = xmlDoc.CreateElement("Ssrq");
            ssswjssrqEelement.InnerText = ssswjssrq;
            nodeJdcxstyfp.AppendChild(ssswjssrqEelement);
            //上次抄报日期
            XmlElement ssswjscbrqEelement = xmlDoc.CreateElement("Scbsrq");
            ssswjscbrqEelement.InnerText = ssswjscbrq;
            nodeJdcxstyfp.AppendChild(ssswjscbrqEelement);
            //抄报清税日期
            XmlElement ssswjcbqsrqEelement = xmlDoc.CreateElement("Csqsrq");
            ssswjcbqsrqEelement.InnerText = ssswjcbqsrq;
            nodeJdcxstyfp.AppendChild(ssswjcbqsrqEelement);

            // 发票类型信息
            //发票种类
            XmlElement ssswjfpzlEelement = xmlDoc.CreateElement("Bszl");
            // These reuse the type-12 flags gathered earlier, not the card-level IC fields.
            ssswjfpzlEelement.InnerText = invllxx_JdcBszl;
            nodeJdcxstyfp.AppendChild(ssswjfpzlEelement);
            //是否抄报成功
            XmlElement ssswjscbzEelement = xmlDoc.CreateElement("Bscgbz");
            ssswjscbzEelement.InnerText = invllxx_JdcBscgbz;
            nodeJdcxstyfp.AppendChild(ssswjscbzEelement);


            //当前库存是否使用购票0-不允许，1-允许
            XmlElement ssswjkcswhrgpclEelement = xmlDoc.CreateElement("Grfpxx");
            ssswjkcswhrgpclEelement.InnerText = invllxx_JdcGrfpxx;
            nodeJdcxstyfp.AppendChild(ssswjkcswhrgpclEelement);
            //当前库存是否使用退票0-不允许，1-允许
            XmlElement ssswjkcswhrtpclEelement = xmlDoc.CreateElement("Thfpxx");
            ssswjkcswhrtpclEelement.InnerText = invllxx_JdcThfpxx;
            nodeJdcxstyfp.AppendChild(ssswjkcswhrtpclEelement);
        }

        //节点五
        if (taxCard.QYLX.ISPTFPDZ)
        {
            //是否到了抄报时间0－没有到1－已经到了
            string sfdcsq = "";
            //是否到了锁死时间0-没有,1-已经到了
            string sfdssq = "";
            //上次日期
            string scbrq = "";
            //抄报清税日期
            string cbqsrq = "";
            //离线额度剩余人元
            string lxeo = "";
            //开具电子发票金额
            string llxe = "";

            // The report and lock flags follow the same last-match rule as the other sections,
            // here for code 51; without a code-51 entry both are "0".
            int llength = 0;
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 51)
                {
                    llength = taxStateInfo.InvTypeInfo[i].IsRepTime;
                }
            }
            if (llength == 0)
            {
                sfdcsq = "0";
            }
            else
            {
                sfdcsq = "1";
            }

            llength = 0;
            for (int i = 0; i < taxStateInfo.InvTypeInfo.Count; i++)
            {
                if (taxStateInfo.InvTypeInfo[i].InvType == 51)
                {
                    llength = taxStateInfo.InvTypeInfo[i].IsLockTime;
                }
            }
            if (llength == 0)
            {
                sfdssq = "0";
            }
            else
            {
                sfdssq = "1";
            }

            List<PZSQType> pzsqInfos = taxCard.SQInfo.PZSQType;
            // Dzkpxe takes the electronic entry's InvAmountLimit with two decimals, which differs
            // from the unformatted offline limit written to Lxxe.
            foreach (PZSQType item in pzsqInfos)
            {
                    if (item.invType == InvoiceType.Electronic)
                {
                    llxe = item.InvAmountLimit.ToString("0.00");
                }
            }

            //抄税信息
            OfflineInvAmount ecyj = taxCard.GetOfflineInvAmout(InvoiceType.Electronic);
            // The remaining electronic offline amount is total less used; a total of 1000 and a
            // used amount of 250 give "750.00".
            double temlxeo = ecyj.InvTotalAmount - ecyj.InvAmount;
            lxeo = temlxeo.ToString("0.00");
            // The three dates are used by position: [1] goes to Ssrq as yyyyMMdd, [0] goes to
            // Scbsrq as yyyyMMddHHmm, and [2] goes to Csqsrq as yyyyMMdd. Any other count of dates
            // leaves all three empty.
            List<string> eletime = taxCard.GetCSDate(51);
            string dqEndDate = string.Empty;
            // All three dates are parsed together, so one date that does not parse throws and
            // stops the whole report rather than leaving a single element empty.
            if (eletime != null && eletime.Count == 3)
            {
                scbrq = System.Convert.ToDateTime(eletime[1]).ToString("yyyyMMdd");

                // Minute precision, the same as Sccbrq in the special/common section.
                cbqsrq = System.Convert.ToDateTime(eletime[0]).ToString("yyyyMMddHHmm");
                dqEndDate = System.Convert.ToDateTime(eletime[2]).ToString("yyyyMMdd");
            }

            {
                // The braces only limit the scope of the element variables; this section's
                // elements are built and appended like those of the other sections.
                XmlElement nodeDzfp = xmlDoc.CreateElement("Dzfp");
                rootElement.AppendChild(nodeDzfp);

                //是否到了抄报时间0-未到，1-已到
                XmlElement sfdcsqElement = xmlDoc.CreateElement("Sfdcsq");
                sfdcsqElement.InnerText = sfdcsq;
                nodeDzfp.AppendChild(sfdcsqElement);

                //是否到了锁死时间0-未到，1-已到
                XmlElement sfdssqElement = xmlDoc.CreateElement("Sfdssq");
                sfdssqElement.InnerText = sfdssq;
                nodeDzfp.AppendChild(sfdssqElement);

                // 离线限额
                XmlElement lxeelement = xmlDoc.CreateElement("Lxxe");
                // The electronic offline limit comes from the earlier PZSQType scan and keeps its
                // unformatted text.
                lxeelement.InnerText = dzfp_dzkpxe;
                nodeDzfp.AppendChild(lxeelement);

                //离线额度剩余人元
                XmlElement lxeoelement = xmlDoc.CreateElement("Lxsyje");
                lxeoelement.InnerText = lxeo;
                nodeDzfp.AppendChild(lxeoelement);

                // 单张开票限额
                XmlElement dzkpxeelement = xmlDoc.CreateElement("Dzkpxe");
                dzkpxeelement.InnerText = llxe;
                nodeDzfp.AppendChild(dzkpxeelement);

                //上次日期
                XmlElement kgrqelement = xmlDoc.CreateElement("Ssrq");
                // The Ssrq element receives scbrq, and the Scbsrq element below receives cbqsrq.
                kgrqelement.InnerText = scbrq;
                nodeDzfp.AppendChild(kgrqelement);
                //抄报清税日期
                XmlElement kcrqelement = xmlDoc.CreateElement("Scbsrq");
                kcrqelement.InnerText = cbqsrq;
                nodeDzfp.AppendChild(kcrqelement);
                //抄报清税日期
                XmlElement dangqElement = xmlDoc.CreateElement("Csqsrq");
                dangqElement.InnerText = dqEndDate;
                nodeDzfp.AppendChild(dangqElement);

                // 发票类型信息
                //发票种类
                XmlElement eBipzlElement = xmlDoc.CreateElement("Bszl");
                // These four elements reuse the code-51 flags gathered before any section was
                // written.
                eBipzlElement.InnerText = invllxx_DzBszl;
                nodeDzfp.AppendChild(eBipzlElement);
                //是否抄报成功
                XmlElement eBscgbzElement = xmlDoc.CreateElement("Bscgbz");
                eBscgbzElement.InnerText = invllxx_DzBscgbz;
                nodeDzfp.AppendChild(eBscgbzElement);
                //当前库存是否使用购票0-不允许，1-允许
                XmlElement eBGrfpxxElement = xmlDoc.CreateElement("Grfpxx");
                eBGrfpxxElement.InnerText = invllxx_DzGrfpxx;
                nodeDzfp.AppendChild(eBGrfpxxElement);
                //当前库存是否使用退票0-不允许，1-允许
                XmlElement eBThfpxxElement = xmlDoc.CreateElement("Thfpxx");
                eBThfpxxElement.InnerText = invllxx_DzThfpxx;
                nodeDzfp.AppendChild(eBThfpxxElement);
            }

           
        }

        // InnerXml gives the declaration and all elements as one string without indentation. An
        // empty element keeps its tag with no text, so callers can tell a missing value from a
        // missing section.
        return xmlDoc.InnerXml;

    }
}
