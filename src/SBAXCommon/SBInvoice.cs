/*
 * Exposes a late-bound COM object that opens a tax card and the invoicing program's local SQLite
 * database, then hands issued invoices to a caller as properties or as one XML string. ConnectKP
 * must succeed first: it checks a version tag, running processes, the database, the card and then
 * a registration file (TY tag) or a dongle (A6 tag), and sets activeFlag. Setting Year, Month or
 * InvKind, or calling InvoiceDataOut, fills invoiceInfo; MoveToPos copies one row into the fields
 * and loads its lines for GetDetails. Under the A6 tag money values leave XORed with a
 * dongle-derived key. Failures are mostly reported through retCode.
 */
using Aisino.FTaxBase;
using Aisino.Framework.Plugin.Core;
using Aisino.Framework.Plugin.Core.Registry;
using Aisino.Framework.Plugin.Core.Util;
using BSDC;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace SBAXCommon
{
    /// <summary>
    /// AutoDispatch gives clients late-bound IDispatch access to the public members, the Guid fixes
    /// the class ID and the ProgId is the name a client creates the object by. All state lives in
    /// instance fields, so one instance holds one connection, one query result and one current
    /// invoice at a time.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Guid("076cc287-d20d-49e5-ba2a-20ae4d505bac")]
    [ProgId("SBAXCommon.SBInvoice")]
    public class SBInvoice
    {
        //printlog4net使用
        private log4net.ILog loger = null;
        //錯誤ID
        private short preRetCode = 0;
        /// <summary>
        /// Status of the last call: 1 after success, 0 before any connection or after DisconnectKP,
        /// 1001 to 1011 for connection failures, 1100 when not connected, 1201 to 1203 for date
        /// input, 2001 and 2101 for positions, 3001 to 3003 for Decrypt and 4001 for TaxDataOut.
        /// preRetCode holds the status InvoiceDataOut brings back after its date errors.
        /// </summary>
        private short retCode = 0;
        /// <summary>
        /// Set by OpenCard when the card object can't be created or the startup executable is
        /// missing, so ConnectKP reports 1001 without reading RetCode or ErrCode from a card that
        /// may be null.
        /// </summary>
        private bool ret1001 = false;
        //開卡狀態判斷
        private bool activeFlag = false;
        //校驗碼回傳
        private string version = string.Empty;
        //納稅人識別號
        private string taxCode = null;//輸出屬性-必填
        //機器編號
        private int machineNum = 0;//輸出屬性-必填
        //稅控卡開卡時間
        private string cardTime = null;//輸出屬性-必填
        //收齊票種集合
        private short[] recoverAvailSet = { 1201, 1202, 1203 };
        //資料集
        private TaxCard taxCard = null;
        /// <summary>
        /// Invoice rows of the last GetInvoiceData or InvoiceDataOut query, newest KPRQ first.
        /// MoveToPos takes row index-1 from it, and count holds its row count.
        /// </summary>
        private DataTable invoiceInfo = null;
        /// <summary>
        /// Detail lines of the current invoice, loaded by MoveToPosZZZP when QDBZ is 0 or by
        /// MoveToPosHY, and read by GetDetailsZZZP and GetDetailsHY with a 1-based index.
        /// </summary>
        private DataTable itemInfo = null;
        /// <summary>
        /// The list lines of the current list invoice (QDBZ != 0). GetDetails reads this table
        /// instead of itemInfo when listFlag is not 0.
        /// </summary>
        private DataTable listInfo = null;
        //校驗用
        private byte[] ID = new byte[32];
        //票面金額校驗
        private long moneyElement = 0;
        /// <summary>
        /// Set in ConnectU3Dog to moneyElement modulo 95, so it lies in 0 to 94; it stays 0 when no
        /// dongle was read.
        /// </summary>
        private byte taxcoderElement = 0x00;
        //收票參數
        //資訊年
        private short year = 0;//輸入屬性
        //資訊月
        private short month = 0;//輸入屬性
        //收票票种
        private int invKind = 0;//輸入屬性
        //开票张数
        private long count = 0;//輸出屬性-必填
        //当前开票
        private long index = 0;//輸入屬性-必填
        //發票解密字串
        private string decryptedString = null;//輸出屬性-必填
        /// <summary>
        /// The fields from here to dybz describe the current invoice. SetGeneralAttribute fills
        /// them from the row MoveToPos selects; a field not yet reached when a conversion throws
        /// keeps the previous invoice's value.
        /// </summary>
        private string typeCode = null;
        private string invNo = null;
        private DateTime invDate;
        private string memoText = null;//16進制資料，不輸出
        private string memo = null;//輸出屬性-必填
        private string billNumber = null;
        private string kpr = null;
        private string fhr = null;
        private string skr = null;
        /// <summary>
        /// BSZT as an int; a null column gives 0.
        /// </summary>
        private int bszt = 0;
        private short zfbz = 0;
        private short xfbz = 0;
        private short dybz = 0;
        /// <summary>
        /// Row count of whichever line table the last MoveToPos loaded, or 0 for a motor vehicle
        /// invoice; GetDetails accepts indexes 1 to this value.
        /// </summary>
        private long detailCount = 0;
        /// <summary>
        /// Set by XMLDataOut to the whole XML document text, or to an empty string when building it
        /// throws.
        /// </summary>
        private string invoiceDataStream = null;//輸出屬性-必填
        //增专增普
        //名称值
        private string wareName = null;
        /// <summary>
        /// Total of the current kind 0 or 2 invoice: HJJE as read under the TY tag, otherwise HJJE
        /// in hundredths XORed with moneyElement and held as a double.
        /// </summary>
        private double amount = 0;
        /// <summary>
        /// SLV times 100, truncated to short; -1 under A6 or 1002 otherwise marks a null SLV.
        /// </summary>
        private short taxRate = 0;
        private double tax = 0;
        //购买方企业名称
        private string buyer = null;
        /// <summary>
        /// GFSH as read, or the Base64 of its GBK bytes under the A6 tag.
        /// </summary>
        private string buyTaxCode = null;
        private string buyerAddress = null;
        private string buyerAccounts = null;
        //销售方企业名称
        private string seller = null;
        /// <summary>
        /// Seller fields are passed through unchanged under both tags, unlike buyTaxCode.
        /// </summary>
        private string sellerTaxCode = null;
        private string sellerAddress = null;
        private string sellerAccounts = null;
        //清单集合
        private short listFlag = 0;
        /// <summary>
        /// The wares_ fields describe one invoice line; GetDetailsZZZP or GetLists refill them on
        /// each accepted GetDetails call for invoice kinds 0 and 2.
        /// </summary>
        private short wares_LineType = 0;
        private string wares_WareName = null;
        private double wares_Amount = 0;
        private short wares_TaxRate = 0;
        private double wares_Tax = 0;
        private decimal wares_Number = 0;
        private decimal wares_Price = 0;
        private string wares_Standard = null;
        private string wares_TaxItem = null;
        private short wares_TaxTag = 0;
        private string wares_Unit = null;
        //機動車
        //付款方納稅人識別號
        private string draweeTaxCode = null;
        /// <summary>
        /// The drawee, carrier, receiver and deliverer fields and stations reuse buyer, seller and
        /// other XXFP columns for freight invoices; MoveToPosHY shows which column feeds each.
        /// </summary>
        private string draweeName = null;
        private string carrierTaxCode = null;
        private string carrierName = null;
        private string receiverTaxCode = null;
        private string receiverName = null;
        private string deliverTaxCode = null;
        private string deliverName = null;
        private string stations = null;
        //貨運貨物或應稅勞務描述
        private string cargoDescription = null;
        //貨運價稅合計
        private double amountHY = 0;
        /// <summary>
        /// SLV of a freight invoice times 100, truncated to short.
        /// </summary>
        private short rate = 0;
        private double taxHY = 0;
        private string machine = null;
        //貨運起運點
        private string cargoNumber = null;
        //貨運貨物運輸方式
        private string cargoLoad = null;
        //貨運稅務機關
        private string swjgmc_HY = null;
        private string swjgdm_HY = null;
        //貨運服務明細
        private string itemName = null;
        /// <summary>
        /// JE of one freight line, encoded under the A6 tag like every other amount.
        /// </summary>
        private double itemPrice = 0;
        //機動車明細增加6個欄位，2017年2月24日
        public string GFMC_JDC
        {
            // The properties ending in _JDC hold the current motor vehicle invoice; MoveToPos_JDC
            // sets each of them, several from columns that other invoice kinds use for different
            // data.
            get; set;
        }
        public string GFNSRSBH_JDC
        {
            get; set;
        }
        public double JSHJ_JDC
        {
            get; set;
        }
        public short SLV_JDC
        {
            get; set;
        }
        public double HJSE_JDC
        {
            get; set;
        }
        public string KHYHMC_JDC
        {
            get; set;
        }
        //机动车基本字段
        public string JQBH_JDC
        {
            get; set;
        }
        public string SFZHM_JDC
        {
            get; set;
        }
        public string CLLX_JDC
        {
            get; set;
        }
        public string CPXH_JDC
        {
            get; set;
        }
        public string CD_JDC
        {
            get; set;
        }
        public string HGZH_JDC
        {
            get; set;
        }
        public string JKZMSH_JDC
        {
            get; set;
        }
        public string SJDH_JDC
        {
            get; set;
        }
        public string FDJHM_JDC
        {
            get; set;
        }
        public string CJHM_JDC
        {
            get; set;
        }
        public string XHDWMC_JDC
        {
            get; set;
        }
        public string NSRSBH_JDC
        {
            get; set;
        }
        public string DZ_JDC
        {
            get; set;
        }
        public string DH_JDC
        {
            get; set;
        }
        public string ZH_JDC
        {
            get; set;
        }
        public string SWJGDM_JDC
        {
            get; set;
        }
        public string SWJGMC_JDC
        {
            get; set;
        }
        public string DW_JDC
        {
            get; set;
        }
        public string XCRS_JDC
        {
            get; set;
        }
        public string SCCJMC_JDC
        {
            get; set;
        }
        //進階參數
        public short RetCode { get => retCode; set => retCode = value; }
        /// <summary>
        /// TaxCode, MachineNum and CardTime are filled from the card only at the end of a
        /// successful ConnectKP; CardTime is the card's TaxClock written as yyyyMMdd.
        /// </summary>
        public string TaxCode { get => taxCode; set => taxCode = value; }
        public int MachineNum { get => machineNum; set => machineNum = value; }
        public string CardTime { get => cardTime; set => cardTime = value; }
        /// <summary>
        /// Year, Month and InvKind drive the monthly query: each accepted assignment reruns
        /// GetInvoiceData at once with the other two as they stand, so setting all three runs three
        /// queries and only the last result remains in invoiceInfo.
        /// </summary>
        public short Year
        {
            get => year;
            set
            {
                year = value;
                GetInvoiceData();
            }
        }
        public short Month
        {
            get => month;
            set
            {
                // A month outside 1 to 12 is ignored without a query, leaving month, invoiceInfo
                // and count as they were.
                if (value <= 0 || value > 12)
                {
                    return;
                }
                month = value;
                GetInvoiceData();
            }
        }
        public int InvKind
        {
            get => invKind;
            set
            {
                // Any int is accepted; GetInvoiceData maps 0, 2, 11 and 12 to kind letters and
                // queries the letter u for every other value.
                invKind = value;
                GetInvoiceData();
            }
        }
        /// <summary>
        /// Count is the row count of the last invoice query; Index is 0 after a query and then the
        /// position MoveToPos last loaded. Both setters only store the value, so writing them
        /// changes no query or row.
        /// </summary>
        public long Count { get => count; set => count = value; }
        public long Index { get => index; set => index = value; }
        public string DecryptedString { get => decryptedString; set => decryptedString = value; }
        public string TypeCode { get => typeCode; set => typeCode = value; }
        public string InvNo { get => invNo; set => invNo = value; }
        public DateTime InvDate { get => invDate; set => invDate = value; }
        public string MemoText { get => memoText; set => memoText = value; }
        public string Memo { get => memo; set => memo = value; }
        public string BillNumber { get => billNumber; set => billNumber = value; }
        public string KPR { get => kpr; set => kpr = value; }
        public string FHR { get => fhr; set => fhr = value; }
        public string SKR { get => skr; set => skr = value; }
        public int Bszt { get => bszt; set => bszt = value; }
        public short Zfbz { get => zfbz; set => zfbz = value; }
        public short Xfbz { get => xfbz; set => xfbz = value; }
        public short Dybz { get => dybz; set => dybz = value; }
        public long DetailCount { get => detailCount; set => detailCount = value; }
        public string InvoiceDataStream { get => invoiceDataStream; set => invoiceDataStream = value; }
        public string BuyTaxCode { get => buyTaxCode; set => buyTaxCode = value; }
        public string Buyer { get => buyer; set => buyer = value; }
        public string WareName { get => wareName; set => wareName = value; }
        public double Amount { get => amount; set => amount = value; }
        public short TaxRate { get => taxRate; set => taxRate = value; }
        public double Tax { get => tax; set => tax = value; }
        public string BuyerAddress { get => buyerAddress; set => buyerAddress = value; }
        public string BuyerAccounts { get => buyerAccounts; set => buyerAccounts = value; }
        public string Seller { get => seller; set => seller = value; }
        public string SellerTaxCode { get => sellerTaxCode; set => sellerTaxCode = value; }
        public string SellerAddress { get => sellerAddress; set => sellerAddress = value; }
        public string SellerAccounts { get => sellerAccounts; set => sellerAccounts = value; }
        public short ListFlag { get => listFlag; set => listFlag = value; }
        public short Wares_LineType { get => wares_LineType; set => wares_LineType = value; }
        public string Wares_WareName { get => wares_WareName; set => wares_WareName = value; }
        public double Wares_Amount { get => wares_Amount; set => wares_Amount = value; }
        public short Wares_TaxRate { get => wares_TaxRate; set => wares_TaxRate = value; }
        public double Wares_Tax { get => wares_Tax; set => wares_Tax = value; }
        public decimal Wares_Number { get => wares_Number; set => wares_Number = value; }
        public decimal Wares_Price { get => wares_Price; set => wares_Price = value; }
        public string Wares_Standard { get => wares_Standard; set => wares_Standard = value; }
        public string Wares_TaxItem { get => wares_TaxItem; set => wares_TaxItem = value; }
        public short Wares_TaxTag { get => wares_TaxTag; set => wares_TaxTag = value; }
        public string Wares_Unit { get => wares_Unit; set => wares_Unit = value; }
        public string DraweeTaxCode { get => draweeTaxCode; set => draweeTaxCode = value; }
        public string DraweeName { get => draweeName; set => draweeName = value; }
        public string CarrierTaxCode { get => carrierTaxCode; set => carrierTaxCode = value; }
        public string CarrierName { get => carrierName; set => carrierName = value; }
        public string ReceiverTaxCode { get => receiverTaxCode; set => receiverTaxCode = value; }
        public string ReceiverName { get => receiverName; set => receiverName = value; }
        public string DeliverTaxCode { get => deliverTaxCode; set => deliverTaxCode = value; }
        public string DeliverName { get => deliverName; set => deliverName = value; }
        public string Stations { get => stations; set => stations = value; }
        public string CargoDescription { get => cargoDescription; set => cargoDescription = value; }
        public double AmountHY { get => amountHY; set => amountHY = value; }
        public short Rate { get => rate; set => rate = value; }
        public double TaxHY { get => taxHY; set => taxHY = value; }
        public string Machine { get => machine; set => machine = value; }
        public string CargoNumber { get => cargoNumber; set => cargoNumber = value; }
        public string CargoLoad { get => cargoLoad; set => cargoLoad = value; }
        public string SWJGMC_HY { get => swjgmc_HY; set => swjgmc_HY = value; }
        public string SWJGDM_HY { get => swjgdm_HY; set => swjgdm_HY = value; }
        public string ItemName { get => itemName; set => itemName = value; }
        public double ItemPrice { get => itemPrice; set => itemPrice = value; }
        #region 加密狗signature詢問
        /// <summary>
        /// The dongle library uses the C calling convention and returns one status byte per call.
        /// ConnectU3Dog reads a nonzero byte from OpenU3DogDevice as success, but 0 as success from
        /// ReadID and AuthenModule, and lets StatusAuthen return 0 or 16.
        /// </summary>
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte OpenU3DogDevice();
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte ReadID(Byte[] buf);
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte U3DogTirpleDes(Int32 i, Byte[] id, Int32 count, Byte[] Buf, Byte[] DestBuf);
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte StatusAuthen(Byte[] buf);
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte AuthenModule(Byte[] buf);
        /// <summary>
        /// Runs the dongle handshake: it reads the dongle ID, derives moneyElement from it, sends
        /// two randomised blocks for checking and returns true only when each step passes and the
        /// reply carries the expected bytes at 11 to 15. It reads taxCard.SysYear and SysMonth, so
        /// it must run after OpenCard; an exception from the library is not caught here and ends in
        /// ConnectKP's outer catch.
        /// </summary>
        bool ConnectU3Dog()
        {
            Byte[] ReadBuf = new Byte[64];
            Byte[] DEBuf = new Byte[64];
            Byte[] Tmpdata = new Byte[16];
            Byte[] Seed = new Byte[16];
            Byte[] Random = new Byte[16];
            Byte[] Result = new Byte[16];
            Byte[] p = { 0xDF, 0x03 };
            Byte[] buffer = new Byte[512];
            Byte[] DestBuf = new Byte[512];
            Byte[] bcd = new Byte[2];
            Byte[] Mode = new Byte[1];
            Byte ret;

            // A zero byte here means the device could not be opened.
            ret = OpenU3DogDevice();
            if (ret == 0)
                return false;
            // ReadID fills 64 bytes; only bytes 32 to 63 are copied into ID, which later keys
            // every U3DogTirpleDes call.
            ret = ReadID(ReadBuf);
            if (ret != 0)
            {
                return false;
            }
            memcpy(ID, 0, ReadBuf, 32, 32);
            // moneyElement weights the first eight ID bytes by 2^8 down to 2^1: ID[0]<<8 +
            // ID[1]<<7 + ... + ID[7]<<1, so it ranges 0 to 130050. With all eight bytes equal to 1
            // it is 256+128+64+32+16+8+4+2 = 510, and taxcoderElement becomes 510 % 95 = 35. It is
            // reset first because the loop only adds.
            moneyElement = 0;
            for (Int32 i = 8; i >= 1; i--)
                moneyElement = moneyElement + (ID[8 - i] << i);
            taxcoderElement = (byte)(moneyElement % 95);

            // Fresh random filler for each handshake, each byte in 0 to 254.
            GetRand(Tmpdata, 0, 16);
            GetRand(Seed, 0, 16);
            GetRand(Random, 0, 16);

            // Seed is processed with mode 1 under ID into Result, then the 64-byte block Tmpdata,
            // Seed, Result, Random is processed the same way into DEBuf and handed to
            // StatusAuthen.
            U3DogTirpleDes(1, ID, 16, Seed, Result);
            memcpy(ReadBuf, 0, Tmpdata, 0, 16);
            memcpy(ReadBuf, 16, Seed, 0, 16);
            memcpy(ReadBuf, 32, Result, 0, 16);
            memcpy(ReadBuf, 48, Random, 0, 16);
            ret = U3DogTirpleDes(1, ID, 64, ReadBuf, DEBuf);
            ret = StatusAuthen(DEBuf);//返回16为检测开卡
            // Both 0 and 16 let the handshake continue; any other status ends it with false.
            if (ret != 16 && ret != 0)
            {
                return false;
            }

            // The 512-byte request: bytes 0 to 8 random, 9 and 10 the card's year modulo 100 and
            // its month, 11 the mode byte, 12 and 13 the two fixed bytes in p, 14 to 21 left zero,
            // 22 to 509 random and 510 and 511 left zero.
            bcd[0] = Convert.ToByte(taxCard.SysYear % 100);
            bcd[1] = Convert.ToByte(taxCard.SysMonth);
            Mode[0] = 0x01;

            GetRand(buffer, 0, 9);
            memcpy(buffer, 9, bcd, 0, 2);
            memcpy(buffer, 11, Mode, 0, 1);
            memcpy(buffer, 12, p, 0, 2);
            GetRand(buffer, 22, 488);
            
            // AuthenModule must return 0 for the processed request; the reply left in DestBuf is
            // then passed through mode 2 back into buffer, overwriting the request.
            ret = U3DogTirpleDes(1, ID, 512, buffer, DestBuf);
            ret = AuthenModule(DestBuf);//明文验证
            if (ret != 0)
            {
                return false;
            }

            ret = U3DogTirpleDes(2, ID, 512, DestBuf, buffer);
            // The reply is accepted only when bytes 11 to 15 hold the five fixed values; byte 11
            // held the mode byte in the request.
            if (buffer[11] != 0x00 || buffer[12] != 0xAC 
                || buffer[13] != 0x59 || buffer[14] != 0x27 
                || buffer[15] != 0xCF)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies count bytes from src starting at starts to dest starting at startd, one at a
        /// time, destination first in the argument order; a range past either array's end throws
        /// IndexOutOfRangeException after the bytes before it have been copied.
        /// </summary>
        private void memcpy(Byte[] dest, Int32 startd, Byte[] src, Int32 starts, Int32 count)
        {
            for (int i = 0; i < count; i++)
            {
                dest[startd + i] = src[starts + i];
            }
        }
        /// <summary>
        /// Writes Num random bytes into Buf from position start, one byte per RNG call; the % 255
        /// maps 255 to 0, so each byte lies in 0 to 254, and a Num of 0 or less writes nothing.
        /// </summary>
        private void GetRand(Byte[] Buf, Int32 start, Int32 Num)
        {
            Int32 i = 0;
            System.Security.Cryptography.RNGCryptoServiceProvider r = new System.Security.Cryptography.RNGCryptoServiceProvider();
            Byte[] one = new Byte[1];
            while (Num > 0)
            {
                r.GetBytes(one);
                Buf[i + start] = Convert.ToByte(one[0] % 255);
                i++;
                Num--;
            }
        }
        #endregion
        //初始化日志
        public SBInvoice()
        {
            try
            {
                // Makes this assembly's folder the process working directory; ConnectKP later
                // finds SBVersion.dat and SBZJCertPW.dat relative to it.
                Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                CoreStartup.LoadProperty();
                // The log file path is written into the log4net config before it is loaded, so
                // output goes to the Log folder one level above the assembly; ConfigureAndWatch
                // reloads the config whenever that file changes.
                string logFile = Path.Combine(Environment.CurrentDirectory, "..\\Log\\Log.log");
                string logConfig = Path.Combine(Environment.CurrentDirectory, "..\\Config\\Common\\log.cfg");
                XmlManager.SetNodeAttribute(logConfig, "log4net/appender/file", "value", logFile);
                log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(logConfig));
                loger = LogUtil.GetLogger<SBInvoice>();
                loger.Info("[申报组件接口-发票] ----------------日志配置完成---------------");
                // taxCard stays null until OpenCard creates it.
                taxCard = null;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 初始化异常:", e);
            }
        }
        //注册文件校验
        private bool CheckRegist()
        {
            try
            {
                // The first two characters of the card's tax code are the area code; a shorter tax
                // code throws and the catch returns false. A card clock before the fixed cutoff,
                // the one area code tested here, or either registration file passes the check.
                string areaCode = taxCard.TaxCode.Substring(0, 2);
                DateTime checkStart = new DateTime(2018, 1, 1);
                if (taxCard.GetCardClock() < checkStart)
                {
                    return true;
                }
                if (areaCode == "13")
                {
                    return true;
                }
                // Either registration file is enough; the results are logged only when one of them
                // passes.
                if (RegisterManager.CheckRegFile("JS") || RegisterManager.CheckRegFile("CT"))
                {
                    loger.Info("[申报组件接口-发票] 校验注册文件JS" + RegisterManager.CheckRegFile("JS").ToString());
                    loger.Info("[申报组件接口-发票] 校验注册文件CT" + RegisterManager.CheckRegFile("CT").ToString());
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 校验注册文件异常:", e);
                return false;
            }
        }
        //检测开票软件是否运行
        private bool CheckKPRunning()
        {
            try
            {
                // Any process whose name equals the startup program's name counts as the invoicing
                // program running, which makes ConnectKP refuse with 1005. If listing the
                // processes throws, false is returned and the connection goes ahead.
                Process[] processes = Process.GetProcesses();
                string kpProcessName = "Aisino.Framework.Startup";
                for (int i = 0; i < processes.Length; i++)
                {
                    if (kpProcessName.Equals(processes[i].ProcessName))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 检测开票软件运行状态异常:", e);
                return false;
            }
        }
        //開卡
        private bool OpenCard(string CertPassword)
        {
            // Creates a card through the factory and opens it with the certificate password. A
            // creation error or a missing startup executable sets ret1001 and returns false before
            // any open; otherwise TaxCardOpen's result is returned and RetCode and ErrCode are
            // logged for ConnectKP to classify.
            TaxCardFactory.CardType = CTaxCardType.Aisino;
            ret1001 = false;
            string startupFile;
            try
            {
                taxCard = TaxCardFactory.CreateTaxCard();
                // The working directory is reset to this assembly's folder so the executable is
                // looked for next to it.
                Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                startupFile = Path.Combine(Environment.CurrentDirectory, "Aisino.Framework.Startup.exe");
                if (taxCard == null || !File.Exists(startupFile))
                {
                    ret1001 = true;
                    return false;
                }
            }
            catch (Exception e)
            {
                loger.Info("[申报组件接口-发票-开卡] ", e);
                ret1001 = true;
                return false;
            }
            bool opened = taxCard.TaxCardOpen(CertPassword);
            loger.Info("[申报组件接口-发票-开卡] RC：" + taxCard.RetCode);
            loger.Info("[申报组件接口-发票-开卡] EC：" + taxCard.ErrCode);
            return opened;
        }
        //建立連線
        public void ConnectKP(string CertPassword)
        {
            // Runs its checks in a fixed order and stops at the first failure with its own code:
            // version tag (1009, 1010), invoicing program running (1005), database (1004), card
            // open (1001, 1002, 1003, 1007, 1008), then registration file (1006) or dongle (1011).
            // The database is opened before the card is tried, and activeFlag becomes true only
            // after every step has passed.
            try
            {
                //加入是否是正確版本的檢測，端線是否正常等
                //當版本檢測到錯誤，就跳出stop-做stateQuery檢測
                string versionFile = Path.Combine(Environment.CurrentDirectory, "SBVersion.dat");
                if (File.Exists(versionFile))
                {
                    // SBVersion.dat holds Base64 text whose GBK decoding must equal one of the two
                    // accepted tags; the tag is kept in version and selects the TY or A6 branch in
                    // every later method. Invalid Base64 decodes to an empty string and gives
                    // 1010.
                    version = Base64Check(File.ReadAllText(versionFile));
                    if (!version.Equals("SBZJJKA6") && !version.Equals("SBZJJKTY"))
                    {
                        retCode = 1010;
                        loger.Info("[申报组件接口-发票] " + retCode + ":无法识别的版本信息");
                        return;
                    }
                }
                else
                {
                    retCode = 1009;
                    loger.Info("[申报组件接口-发票] " + retCode + ":版本信息缺失");
                    return;
                }

                //Write log before open
                loger.Info("[申报组件接口-发票] 开始建立连接...");
                // Only whether a password was given is logged; the password itself is masked.
                loger.Info("[申报组件接口-发票] 输入证书密码：" + (string.IsNullOrEmpty(CertPassword) ? string.Empty : "******"));

                loger.Info("[申报组件接口-发票] 检测开票软件是否运行...");
                if (CheckKPRunning())
                {
                    retCode = 1005;
                    loger.Info("[申报组件接口-发票] " + retCode + ":开票软件运行中");
                    return;
                }
                else
                {
                    loger.Info("[申报组件接口-发票] 开票软件运行检测完毕");
                }

                try
                {
                    // A null string means the database file is absent; OpenDB then builds the same
                    // string again and connects with it.
                    if (GetSQLiteConnString() == null)
                    {
                        retCode = 1004;
                        loger.Info("[申报组件接口-发票] 数据库不存在");
                        return;
                    }
                    loger.Info("[申报组件接口-发票] 开始连接数据库...");
                    if (!OpenDB())
                    {
                        retCode = 1004;
                        loger.Info("[申报组件接口-发票] " + retCode + ":数据库打开失败");
                        return;
                    }
                    loger.Info("[申报组件接口-发票] 数据库连接完成");
                }
                catch (Exception e)
                {
                    retCode = 1004;
                    loger.Info("[申报组件接口-发票] " + retCode + ":数据库打开失败", e);
                    return;
                }

                try
                {
                    loger.Info("[申报组件接口-发票] 开始进行开卡操作...");
                    // An empty password falls back to the text of SBZJCertPW.dat. Without that
                    // file retCode becomes 1001 but the open is still tried with the empty
                    // password, and a later success overwrites the code. A null password throws
                    // here and ends as 1002.
                    if (CertPassword.Equals(string.Empty))
                    {
                        loger.Info("[申报组件接口-发票] 证书密码为空");
                        string CertPasswordFile = Path.Combine(Environment.CurrentDirectory, "SBZJCertPW.dat");
                        if (File.Exists(CertPasswordFile))
                        {
                            loger.Info("[申报组件接口-发票] Read CerFile");
                            CertPassword = (File.ReadAllText(CertPasswordFile));
                            loger.Info("[申报组件接口-发票] CerFile : " + (string.IsNullOrEmpty(CertPassword) ? string.Empty : "******"));
                        }
                        else
                        {
                            loger.Info("[申报组件接口-发票] 无证书口令文件");
                            retCode = 1001;
                        }
                    }
                    // A failed open is classified in order: environment problems through ret1001
                    // first, then card RetCode -1111 as 1007, an ErrCode starting with CA_ as
                    // 1008, and anything else as 1003.
                    if (!OpenCard(CertPassword))
                    {
                        if (ret1001)
                        {
                            retCode = 1001;
                            loger.Info("[申报组件接口-发票] " + retCode + ":开票系统访问失败");
                            return;
                        }
                        if (taxCard.RetCode == -1111)
                        {
                            retCode = 1007;
                            loger.Info("[申报组件接口-发票] " + retCode + ":以默认证书密码连接，开启失败");
                        }
                        else if (taxCard.ErrCode.StartsWith("CA_"))
                        {
                            retCode = 1008;
                            loger.Info("[申报组件接口-发票] " + retCode + ":证书密码有误");
                        }
                        else
                        {
                            retCode = 1003;
                            loger.Info("[申报组件接口-发票] " + retCode + ":金税卡开启失败");
                        }
                        return;
                    }
                    loger.Info("[申报组件接口-发票] 开卡接口调用完成：" + taxCard.ErrCode);
                }
                catch (Exception e)
                {
                    retCode = 1002;
                    loger.Info("[申报组件接口-发票] " + retCode + ":金税卡访问失败", e);
                    return;
                }
                //注册检测
                if (version.Equals("SBZJJKTY"))
                {
                    loger.Info("[申报组件接口-发票] 开始注册文件校验...");
                    if (!CheckRegist())
                    {
                        // DisconnectKP resets retCode to 0, so it runs before the failure code is
                        // set; the same order holds in the dongle branch.
                        DisconnectKP();
                        retCode = 1006;
                        loger.Info("[申报组件接口-发票] " + retCode + ":注册文件校验失败");
                        return;
                    }
                    loger.Info("[申报组件接口-发票] 注册文件校验完成...");
                }
                else if (version.Equals("SBZJJKA6"))
                {
                    loger.Info("[申报组件接口-发票] 开始加密狗连接");
                    if (!ConnectU3Dog())
                    {
                        DisconnectKP();
                        retCode = 1011;
                        loger.Info("[申报组件接口-发票] " + retCode + ":加密狗连接失败");
                        return;
                    }
                    loger.Info("[申报组件接口-发票] 加密狗连接完成...");
                }
                retCode = 1;
                if (retCode == 1)
                {
                    // Only here does the object become active and publish the card's tax code,
                    // machine number and clock; later calls check activeFlag before reading the
                    // card or the data.
                    activeFlag = true;
                    TaxCode = taxCard.TaxCode;
                    machineNum = taxCard.Machine;
                    cardTime = taxCard.TaxClock.ToString("yyyyMMdd");
                }
                else
                {
                    DisconnectKP();
                }
                loger.Info("[申报组件接口-发票] ----------------开卡操作完成---------------");
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 建立连接异常：", e);
            }
        }
        //打開數據庫
        private bool OpenDB()
        {
            // Builds the connection string again and hands it to SQLiteHelper; any exception on
            // the way gives false.
            try
            {
                SQLiteHelper.ConnValue(GetSQLiteConnString());
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票-打开数据库] 打开数据库异常：", e);
                return false;
            }
            return true;
        }
        //取得數據庫連接字串
        private string GetSQLiteConnString()
        {
            try
            {
                // The database file sits under Bin in the folder the registry gives for the
                // invoicing program. Null means the file does not exist; an exception gives an
                // empty string instead.
                string database = GetDBPath() + "\\Bin\\cc3268.dll";
                if (!File.Exists(database))
                {
                    return null;
                }
                string connString = string.Format("Data Source={0};Pooling=true;Password=<db-password>;", database);
                return connString;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票-配置数据库连接参数] 连接参数配置异常：", e);
            }
            return string.Empty;
        }
        private string GetDBPath()
        {
            // Reads the Path value of the program's App Paths entry under HKLM. A missing key, a
            // missing value or any registry error leaves an empty path, and the database is then
            // looked for under \Bin of the current drive's root.
            string curPath = "";
            try
            {
                using RegistryKey currKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                using RegistryKey aisinoKey = currKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe");
                if (aisinoKey != null)
                {
                    curPath = aisinoKey.GetValue("Path").ToString();
                }
            }
            catch
            {

            }
            return curPath;
        }
        //SQL字符串转义
        private static string SqlQuote(string value)
        {
            // Doubles each single quote so a value can sit inside a '...' SQL literal: a'b becomes
            // a''b. Null is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }
        //断开连接
        public void DisconnectKP()
        {
            // Closes the card if open and the database connection, then resets retCode to 0 and
            // activeFlag to false whatever CloseCard met; taxCard itself is kept, so its ErrCode
            // can still be logged.
            loger.Info("[申报组件接口-发票] 开始断开连接...");
            CloseCard();
            loger.Info("[申报组件接口-发票] EC：" + (taxCard != null ? taxCard.ErrCode : string.Empty));
            loger.Info("[申报组件接口-发票] 已断开连接");
            retCode = 0;
            activeFlag = false;
            loger.Info("[申报组件接口-发票] ****************关卡操作完成******************");
        }
        //關卡
        private void CloseCard()
        {
            try
            {
                loger.Info("[申报组件接口-发票] 开始判断开卡状态...");
                // Only an open card is closed; the SQLite connection is closed whether or not a
                // card was ever created or opened.
                if (taxCard != null && taxCard.IsTaxOpen)
                {
                    taxCard.TaxCardClose();
                    loger.Info("[申报组件接口-发票] 断开连接，返回值：" + taxCard.ErrCode);
                }
                SQLiteHelper.CloseConn();
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 关卡异常", e);
            }
        }
        //GetInvoiceData重構
        public void GetInvoiceData()
        {
            // Queries XXFP for the invoices of the current invKind, year and month into
            // invoiceInfo, newest first. It does not check activeFlag, and the property setters
            // call it on each assignment.
            loger.Info("按月start of invDataOut - retCode" + retCode);//檢查抄稅成功要讀取發票張數
            try
            {
                // Kind codes map to the FPZL letters: 0 to s, 2 to c, 11 to f, 12 to j; any other
                // code keeps the letter u.
                char invKindChar = 'u';
                switch (invKind)
                {
                    case 0:
                        invKindChar = 's';
                        break;
                    case 2:
                        invKindChar = 'c';
                        break;
                    case 11:
                        invKindChar = 'f';
                        break;
                    case 12:
                        invKindChar = 'j';
                        break;
                    default:
                        break;
                }
                string cmdInvoice = string.Empty;
                // Both queries match the year and month of KPRQ; only the non-TY query also drops
                // rows whose sixth YYSBZ character is 1 or 2. The month is padded to two digits
                // because strftime('%m') returns 01 to 12, so month 3 is compared as '03'.
                if (version.Equals("SBZJJKTY"))
                {
                    cmdInvoice =
                        "SELECT FPDM, FPHM, KPRQ, BZ, XSDJBH, KPR, FHR, SKR, BSZT, ZFBZ, XFBZ, DYBZ, ZYSPMC, HJJE, SLV, HJSE, GFMC, GFSH, GFDZDH, GFYHZH, XFMC, XFSH, XFDZDH, XFYHZH, QDBZ, MDD, CM, TYDH, YSHWXX, JQBH, QYD, YYZZH, HYBM, SCCJMC, XSBM, XFDZ, KHYHMC, ZHD, XHD, XFDH, KHYHZH FROM XXFP WHERE FPZL= '"
                        + invKindChar
                        + "' AND strftime('%Y', KPRQ)= '"
                        + year.ToString()
                        + "' AND strftime('%m',KPRQ)= '"
                        + month.ToString("d2")    //格式化
                        + "' ORDER BY KPRQ DESC;";
                }
                else
                {
                    cmdInvoice = "SELECT FPDM, FPHM, KPRQ, BZ, XSDJBH, KPR, FHR, SKR, BSZT, ZFBZ, XFBZ, DYBZ, ZYSPMC, HJJE, SLV, HJSE, GFMC, GFSH, GFDZDH, GFYHZH, XFMC, XFSH, XFDZDH, XFYHZH, QDBZ, MDD, CM, TYDH, YSHWXX, JQBH, QYD, YYZZH, HYBM, SCCJMC, XSBM, XFDZ, KHYHMC, ZHD, XHD, XFDH, KHYHZH FROM XXFP WHERE FPZL= '"
                        + invKindChar
                        + "' AND strftime('%Y', KPRQ)= '"
                        + year.ToString()
                        + "' AND strftime('%m',KPRQ)= '"
                        + month.ToString("d2")    //格式化
                        + "' AND substr(YYSBZ, 6, 1) != '1' AND substr(YYSBZ, 6, 1) != '2' ORDER BY KPRQ DESC;";
                }
                // If the query throws, the catch leaves invoiceInfo, count and index as they were.
                invoiceInfo = SQLiteHelper.GetDataSet(cmdInvoice);
                // count is the upper bound MoveToPos checks its index against.
                count = invoiceInfo.Rows.Count;
                loger.Info("[申报组件接口-发票] 发票张数" + count);
                // index 0 means no row of this result has been loaded; the current-invoice fields
                // still hold the previous invoice until MoveToPos runs.
                index = 0;
                loger.Info("按月end of InvDataOut- " + count);
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取已开发票信息异常：", e);
            }
        }
        //按日期發票資訊輸出
        public void InvoiceDataOut(string InvKind, string StartTime, string EndTime)
        {
            // Date-range form of GetInvoiceData: StartTime and EndTime are yyyyMMdd strings and
            // InvKind is a kind letter. Input errors return early with 1201 (length), 1202 (not a
            // date) or 1203 (start after end) and leave invoiceInfo untouched; a null StartTime or
            // EndTime throws and is only logged.
            try
            {
                //this.InvDataOut only query data by year and month
                //so i write the part below
                if (StartTime.Length != 8 || EndTime.Length != 8)
                {
                    // The current status is saved only when it is not itself a date error, so a
                    // chain of bad calls keeps the last good status: with retCode 1, a bad length
                    // saves 1 and sets 1201, a following unparseable date sets 1202 and still
                    // keeps 1, and the next valid call restores 1.
                    if (Array.IndexOf(recoverAvailSet, retCode) < 0)
                    {
                        preRetCode = retCode;
                    }
                    retCode = 1201;//参数录入错误：开票日期不合法，格式不正确
                    return;
                }
                DateTime startDate;
                DateTime endDate;
                if (!DateTime.TryParseExact(StartTime, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out startDate)
                    || !DateTime.TryParseExact(EndTime, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
                {
                    if (Array.IndexOf(recoverAvailSet, retCode) < 0)
                    {
                        preRetCode = retCode;
                    }
                    retCode = 1202;//参数录入错误：开票日期不合法，不能转换成日期格式
                    loger.Info("[申报组件接口-发票] 结束判断格式转换是否正确" + retCode);
                    return;
                }
                DateTime StartDateTime = DateTime.ParseExact(StartTime, "yyyyMMdd", null);
                DateTime EndDateTime = DateTime.ParseExact(EndTime, "yyyyMMdd", null);
                if (DateTime.Compare(StartDateTime, EndDateTime) > 0)
                {
                    if (Array.IndexOf(recoverAvailSet, retCode) < 0)
                    {
                        preRetCode = retCode;
                    }
                    retCode = 1203;//参数录入错误：截止日期不能小于起始日期
                    loger.Info("[申报组件接口-发票] 结束比较起始时间" + retCode);
                    return;
                }
                // A valid call after date errors restores the status that was in place before them.
                // Without a date error in between, the status stays as it is.
                if (Array.IndexOf(recoverAvailSet, retCode) >= 0)
                {
                    retCode = preRetCode;
                }
                string cmdInvoice = string.Empty;

                //invKind小写，和previous函数参数保持一致
                InvKind = InvKind.ToLower();
                // The letter sets invKind directly, so MoveToPos and GetDetails dispatch on it
                // without a monthly query running; an unknown letter leaves invKind as it was
                // while the SQL still filters on that letter.
                switch (InvKind)
                {
                    case "s":
                        invKind = 0;
                        break;
                    case "c":
                        invKind = 2;
                        break;
                    case "f":
                        invKind = 11;
                        break;
                    case "j":
                        invKind = 12;
                        break;
                    default:
                        break;
                }
                // KPRQ is compared as text with day starts: from the start day inclusive to the
                // day after the end exclusive, so invoices issued at any time on the end day are
                // included. Only the non-TY query filters on YYSBZ, as in GetInvoiceData.
                if (version.Equals("SBZJJKTY"))
                {
                    cmdInvoice =
                        "SELECT FPDM, FPHM, KPRQ, BZ, XSDJBH, KPR, FHR, SKR, BSZT, ZFBZ, XFBZ, DYBZ, ZYSPMC, HJJE, SLV, HJSE, GFMC, GFSH, GFDZDH, GFYHZH, XFMC, XFSH, XFDZDH, XFYHZH, QDBZ, MDD, CM, TYDH, YSHWXX, JQBH, QYD, YYZZH, HYBM, SCCJMC, XSBM, XFDZ, KHYHMC, ZHD, XHD, XFDH, KHYHZH FROM XXFP WHERE FPZL= '"
                        + SqlQuote(InvKind.ToLower())
                        + "' AND KPRQ >= strftime('%Y-%m-%d', '"
                        + StartDateTime.ToString("yyyy-MM-dd")
                        + "') AND KPRQ < strftime('%Y-%m-%d', '"
                        + EndDateTime.AddDays(1).ToString("yyyy-MM-dd")
                        + "') ORDER BY KPRQ DESC;";
                }
                else
                {
                    cmdInvoice = "SELECT FPDM, FPHM, KPRQ, BZ, XSDJBH, KPR, FHR, SKR, BSZT, ZFBZ, XFBZ, DYBZ, ZYSPMC, HJJE, SLV, HJSE, GFMC, GFSH, GFDZDH, GFYHZH, XFMC, XFSH, XFDZDH, XFYHZH, QDBZ, MDD, CM, TYDH, YSHWXX, JQBH, QYD, YYZZH, HYBM, SCCJMC, XSBM, XFDZ, KHYHMC, ZHD, XHD, XFDH, KHYHZH FROM XXFP WHERE FPZL= '"
                        + SqlQuote(InvKind.ToLower())
                        + "' AND KPRQ >= strftime('%Y-%m-%d', '"
                        + StartDateTime.ToString("yyyy-MM-dd")
                        + "') AND KPRQ < strftime('%Y-%m-%d', '"
                        + EndDateTime.AddDays(1).ToString("yyyy-MM-dd")
                        + "') AND substr(YYSBZ, 6, 1) != '1' AND substr(YYSBZ, 6, 1) != '2' ORDER BY KPRQ DESC;";
                }
                // As in GetInvoiceData, count and index are reset only after the query returns.
                invoiceInfo = SQLiteHelper.GetDataSet(cmdInvoice);
                count = invoiceInfo.Rows.Count;
                index = 0;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取已开发票信息异常：", e);
            }
        }

        //通用屬性
        private void SetGeneralAttribute(DataRow dr)
        {
            // Copies the columns every invoice kind shares from one XXFP row into the
            // current-invoice fields. A conversion error stops the copy at that column, later
            // fields keep the previous invoice's values and the error is only logged, so MoveToPos
            // still reports 1.
            try
            {
                typeCode = dr["FPDM"].ToString();
                // FPHM is left-padded with zeros to eight characters, so 123 becomes 00000123, and
                // longer numbers stay as they are; the line queries of MoveToPosZZZP and
                // MoveToPosHY match on this padded value.
                invNo = dr["FPHM"].ToString().PadLeft(8, '0');
                invDate = Convert.ToDateTime(dr["KPRQ"]);
                loger.Info("[申报组件接口-发票] 发票代码" + typeCode);
                loger.Info("[申报组件接口-发票] 发票号码" + invNo);


                // MemoText is always cleared. BZ holds Base64 of GBK text and is decoded into
                // memo; a null column or an empty decoding gives an empty string, and invalid
                // Base64 throws and stops the copy here.
                memoText = string.Empty;
                if (dr["BZ"] == DBNull.Value)
                    memo = string.Empty;
                else
                {
                    byte[] temp = Convert.FromBase64String(dr["BZ"].ToString());
                    if (null != temp && temp.Length > 0)
                    {
                        memo = System.Text.Encoding.GetEncoding("GBK").GetString(temp);
                    }
                    else
                    {
                        memo = string.Empty;
                    }
                }

                billNumber = dr["XSDJBH"].ToString();
                kpr = dr["KPR"].ToString();
                fhr = dr["FHR"].ToString();
                skr = dr["SKR"].ToString();
                // A null BSZT counts as 0; ZFBZ, XFBZ and DYBZ are converted without a null check.
                if (dr["BSZT"] == DBNull.Value)
                    bszt = 0;
                else
                    bszt = Convert.ToInt32(dr["BSZT"]);
                zfbz = Convert.ToInt16(dr["ZFBZ"]);
                xfbz = Convert.ToInt16(dr["XFBZ"]);
                dybz = Convert.ToInt16(dr["DYBZ"]);
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取共有属性异常：", e);
            }
        }
        //状态查询
        public void StateQuery()
        {
            loger.Info("[申报组件接口-发票] 进入状态查询");
            // Hands this object's logger to Ztcx before the query; the result is stored in memo,
            // so it replaces the current invoice's memo until the next MoveToPos.
            Ztcx.loger = loger;
            memo = Ztcx.XMLDataOutJSPStateQuery(null);
            loger.Info("[申报组件接口-发票] 状态查询内容" + memo);
            loger.Info("[申报组件接口-发票] 结束状态查询");
        }
        //发票切换，需要重新建立连接
        public void MoveToPos(long index)
        {
            // Loads invoice number index, counted from 1 in the order of the last query, into the
            // current-invoice fields and loads its lines. Without a connection it sets 1100;
            // outside 1 to count it sets 2001 and changes nothing. retCode becomes 1 before the
            // kind-specific loader runs, and the loaders catch their own errors, so 1 does not
            // prove the fields were filled.
            loger.Info("[申报组件接口-发票] 进入" + index + "查询");
            try
            {
                if (activeFlag)
                {
                    if (index <= 0 || index > count)
                    {
                        loger.Info("[申报组件接口-发票]当前查询" + index);
                        loger.Info("[申报组件接口-发票]总票数" + count);
                        retCode = 2001;
                        return;
                    }
                    retCode = 1;
                    loger.Info("[申报组件接口-发票]对应票种" + invKind);
                    //基于票种不同，显示控件不同
                    switch (invKind)
                    {
                        // invKind comes from the last InvKind assignment or InvoiceDataOut call;
                        // for any value not listed nothing is loaded and the Index field keeps its
                        // old value.
                        case 0:
                            MoveToPosZZZP(index, 0);
                            break;
                        case 2:
                            MoveToPosZZZP(index, 2);
                            break;
                        case 11:
                            MoveToPosHY(index);
                            break;
                        case 12:
                            MoveToPos_JDC(index);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    retCode = 1100;
                    return;
                }
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取单张发票属性异常：", e);
            }
            loger.Info("[申报组件接口-发票] 结束" + index + "查询");
        }
        /// <summary>
        /// Loads an invoice of kind 0 (letter s) or 2 (letter c): the shared fields, totals, rate,
        /// buyer and seller, then its lines from XXFP_MX when QDBZ is 0 or from XXFP_XHQD
        /// otherwise, matched on kind letter, FPDM and padded FPHM and sorted by FPMXXH.
        /// </summary>
        private void MoveToPosZZZP(long index, int InvKind)
        {
            try
            {
                this.index = index;
                string kindLetter = string.Empty;
                if (InvKind == 0)
                {
                    kindLetter = "s";
                }
                if (InvKind == 2)
                {
                    kindLetter = "c";
                }
                // index is 1-based, so this is row index-1; MoveToPos has already checked it
                // against count.
                DataRow dr = invoiceInfo.Rows[(int)(index - 1)];
                //setGeneralAttribute
                SetGeneralAttribute(dr);
                //giant data structure
                wareName = dr["ZYSPMC"].ToString();
                // Under the TY tag HJJE is passed through. Otherwise it is scaled to hundredths,
                // rounded by Convert.ToInt64 and XORed with moneyElement: 123.45 becomes 12345,
                // and with moneyElement 510 the result is 12345 ^ 510 = 12743. Rounding absorbs
                // products such as 12344.999..., and a moneyElement of 0 leaves the plain
                // hundredths.
                if (version.Equals("SBZJJKTY"))
                {
                    amount = Convert.ToDouble(dr["HJJE"]);
                }
                else
                {
                    amount = Convert.ToInt64(Convert.ToDouble(dr["HJJE"]) * 100) ^ moneyElement;
                }

                // A null SLV becomes a marker rather than a rate: -1 under A6, 1002 otherwise. A
                // stored 0.13 becomes 13, the product truncated to short.
                if (dr["SLV"] == DBNull.Value)
                {
                    if(version.Equals("SBZJJKA6"))
                    {
                        taxRate = -1;
                    }
                    else
                    {
                        taxRate = 1002;
                    }
                }
                else
                {
                    taxRate = (short)(Convert.ToDouble(dr["SLV"].ToString()) * 100);
                }

                if (version.Equals("SBZJJKTY"))
                {
                    tax = Convert.ToDouble(dr["HJSE"]);
                }
                else
                {
                    tax = Convert.ToInt64(Convert.ToDouble(dr["HJSE"]) * 100) ^ moneyElement;
                }

                buyer = dr["GFMC"].ToString();
                buyTaxCode = dr["GFSH"].ToString();
                // Under A6 the buyer's tax code leaves as the Base64 of its GBK bytes; an empty
                // code stays empty.
                if (version.Equals("SBZJJKA6"))
                {
                    buyTaxCode = base64coder(buyTaxCode);
                }
                buyerAddress = dr["GFDZDH"].ToString();
                buyerAccounts = dr["GFYHZH"].ToString();
                seller = dr["XFMC"].ToString();
                sellerTaxCode = dr["XFSH"].ToString();
                sellerAddress = dr["XFDZDH"].ToString();
                sellerAccounts = dr["XFYHZH"].ToString();

                listFlag = Convert.ToInt16(dr["QDBZ"]);
                string cmdData = string.Empty;
                if (listFlag == 0)
                {
                    //not 清单
                    cmdData = "SELECT FPHXZ, SPMC, JE, SLV, SE, SL, DJ, GGXH, SPSM, HSJBZ, JLDW FROM XXFP_MX"
                        + " WHERE FPZL='"
                        + kindLetter
                        + "' AND FPDM = '"
                        + SqlQuote(typeCode)
                        + "' AND FPHM = '"
                        + SqlQuote(invNo)
                        + "' ORDER BY FPMXXH ASC;";
                    // detailCount follows the table just loaded; the other table keeps the lines
                    // of an earlier invoice, and GetDetails chooses between them by listFlag.
                    itemInfo = SQLiteHelper.GetDataSet(cmdData);
                    detailCount = itemInfo.Rows.Count;
                }
                else
                {
                    //清单
                    cmdData = "SELECT FPHXZ, SPMC, JE, SLV, SE, SL, DJ, GGXH, SPSM, HSJBZ, JLDW FROM XXFP_XHQD"
                        + " WHERE FPZL='"
                        + kindLetter
                        + "' AND FPDM = '"
                        + SqlQuote(typeCode)
                        + "' AND FPHM = '"
                        + SqlQuote(invNo)
                        + "' ORDER BY FPMXXH ASC;";
                    listInfo = SQLiteHelper.GetDataSet(cmdData);
                    detailCount = listInfo.Rows.Count;
                }
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取增专增普属性异常：", e);
            }
        }
        /// <summary>
        /// Loads a freight invoice (kind 11, letter f). The freight fields reuse general columns:
        /// the drawee comes from GFSH and GFMC, the carrier from XFMC and XFSH, the receiver from
        /// CM and GFDZDH, the deliverer from TYDH and XFDZDH, stations from XFYHZH. Its lines are
        /// SPMC and JE from XXFP_MX, matched on letter, FPDM and FPHM, with no ORDER BY.
        /// </summary>
        private void MoveToPosHY(long index)
        {
            try
            {
                this.index = index;
                loger.Info("[申报组件接口-发票] 查询目标发票" + index);
                string kindLetter = "f";
                DataRow dr = invoiceInfo.Rows[(int)(index - 1)];

                SetGeneralAttribute(dr);

                // Total and tax follow the same TY/A6 rule as MoveToPosZZZP; the rate is SLV times
                // 100, truncated to short.
                if (version.Equals("SBZJJKTY"))
                {
                    amountHY = Convert.ToDouble(dr["HJJE"]);
                }
                else
                {
                    amountHY = Convert.ToInt64(Convert.ToDouble(dr["HJJE"]) * 100) ^ moneyElement;
                }

                rate =((short)((Convert.ToDouble(dr["SLV"])) * 100));
                
                if (version.Equals("SBZJJKTY"))
                {
                    taxHY = Convert.ToDouble(dr["HJSE"]);
                }
                else
                {
                    taxHY = Convert.ToInt64(Convert.ToDouble(dr["HJSE"]) * 100) ^ moneyElement;
                }
                draweeTaxCode = dr["GFSH"].ToString();
                if (version.Equals("SBZJJKA6"))
                {
                    draweeTaxCode = base64coder(draweeTaxCode);
                }
                draweeName = dr["GFMC"].ToString();
                carrierName = dr["XFMC"].ToString();
                carrierTaxCode = dr["XFSH"].ToString();
                receiverTaxCode = dr["CM"].ToString();
                receiverName = dr["GFDZDH"].ToString();
                deliverTaxCode = dr["TYDH"].ToString();
                deliverName = dr["XFDZDH"].ToString();
                stations = dr["XFYHZH"].ToString();
                // YSHWXX holds Base64 of GBK text like BZ; a null column or an empty decoding
                // gives an empty description.
                if (dr["YSHWXX"] == DBNull.Value)
                {
                    cargoDescription = string.Empty;
                }
                else
                {
                    byte[] temp = Convert.FromBase64String(dr["YSHWXX"].ToString());
                    if (null != temp && temp.Length > 0)
                    {
                        cargoDescription = System.Text.Encoding.GetEncoding("GBK").GetString(temp);
                    }
                    else
                    {
                        cargoDescription = string.Empty;
                    }
                }
                // JQBH, QYD and YYZZH feed machine, cargoNumber and cargoLoad; GFYHZH and HYBM
                // feed the tax office name and code.
                machine = dr["JQBH"].ToString();
                cargoNumber = dr["QYD"].ToString();
                cargoLoad = dr["YYZZH"].ToString();
                swjgmc_HY = dr["GFYHZH"].ToString();
                swjgdm_HY = dr["HYBM"].ToString();

                string cmdData = "SELECT SPMC, JE FROM XXFP_MX WHERE FPZL='"
                    + kindLetter
                    + "' AND FPDM = '"
                    + SqlQuote(typeCode)
                    + "' AND FPHM = '"
                    + SqlQuote(invNo)
                    + "';";
                itemInfo = SQLiteHelper.GetDataSet(cmdData);
                // detailCount follows the freight lines, which GetDetailsHY reads with a 1-based
                // index.
                detailCount = itemInfo.Rows.Count;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取货运发票属性异常：", e);
            }
        }
        /// <summary>
        /// Loads a motor vehicle invoice (kind 12) into the _JDC properties, several from general
        /// columns: SFZHM from XSBM, CLLX from GFDZDH, CPXH from XFDZ, CD from KHYHMC, FDJHM from
        /// ZHD, CJHM from XHD, DW from YYZZH, XCRS from MDD. No lines are loaded and detailCount
        /// ends at 0, so GetDetails rejects every index for this invoice with 2101.
        /// </summary>
        private void MoveToPos_JDC(long index)
        {
            try
            {
                this.index = index;
                DataRow dr = invoiceInfo.Rows[(int)(index - 1)];
                SetGeneralAttribute(dr);
                //[机动车基本字段]
                JQBH_JDC = dr["JQBH"].ToString();//机器编号
                GFMC_JDC = dr["GFMC"].ToString();
                GFNSRSBH_JDC = dr["GFSH"].ToString();
                if (version.Equals("SBZJJKA6"))
                {
                    GFNSRSBH_JDC = base64coder(GFNSRSBH_JDC);
                }
                SCCJMC_JDC = dr["SCCJMC"].ToString();//生产厂家
                SFZHM_JDC = dr["XSBM"].ToString();
                CLLX_JDC = dr["GFDZDH"].ToString();//车辆类型
                CPXH_JDC = dr["XFDZ"].ToString();//销售方企业地址
                CD_JDC = dr["KHYHMC"].ToString();//销售方开户行名称
                HGZH_JDC = dr["CM"].ToString();//合格证号
                JKZMSH_JDC = dr["TYDH"].ToString();//进口证明书号
                SJDH_JDC = dr["QYD"].ToString();//商检单号
                FDJHM_JDC = dr["ZHD"].ToString();//发动机号码
                CJHM_JDC = dr["XHD"].ToString();//车架号码
                XHDWMC_JDC = dr["XFMC"].ToString();
                NSRSBH_JDC = dr["XFSH"].ToString();
                DZ_JDC = dr["XFDZDH"].ToString();
                DH_JDC = dr["XFDH"].ToString();
                KHYHMC_JDC = dr["XFYHZH"].ToString();
                ZH_JDC = dr["KHYHZH"].ToString();
                double amountJDC = 0;
                double taxJDC = 0;
                // JSHJ_JDC is HJJE plus HJSE. Under TY both are plain; otherwise the tax and the
                // sum are each scaled to hundredths and XORed with moneyElement, so HJJE 100 and
                // HJSE 13 give 1300 ^ moneyElement and 11300 ^ moneyElement.
                if (version.Equals("SBZJJKTY"))
                {
                    amountJDC = Convert.ToDouble(dr["HJJE"]);
                    taxJDC = Convert.ToDouble(dr["HJSE"]);
                    HJSE_JDC = taxJDC;//合计税额
                    JSHJ_JDC = amountJDC + taxJDC;//价税合计
                }
                else
                {
                    taxJDC = Convert.ToInt64(Convert.ToDouble(dr["HJSE"]) * 100) ^ moneyElement;
                    HJSE_JDC = taxJDC;//合计税额
                    double totalJDC = Convert.ToDouble(dr["HJJE"]) + Convert.ToDouble(dr["HJSE"]);
                    JSHJ_JDC = Convert.ToInt64(totalJDC * 100) ^ moneyElement;//价税合计
                }
                // A null SLV reads as an empty string through DBNull's ToString and selects the
                // marker: -1 under A6, 0 otherwise, not the 1002 MoveToPosZZZP uses.
                string slvJDC = dr["SLV"].ToString();
                if (string.IsNullOrEmpty(slvJDC))
                {
                    if (version.Equals("SBZJJKA6"))
                    {
                        SLV_JDC = -1;
                    }
                    else
                    {
                        SLV_JDC = 0;
                    }
                }
                else
                {
                    SLV_JDC = ((short)((Convert.ToDouble(slvJDC)) * 100));
                }
                SWJGDM_JDC = dr["HYBM"].ToString();
                SWJGMC_JDC = dr["GFYHZH"].ToString();
                DW_JDC = dr["YYZZH"].ToString();//吨位
                XCRS_JDC = dr["MDD"].ToString();//限乘人数
                //[发票基本字段]
                //TypeCode	String
                //InvNo	String
                //InvDate	Date
                //MemoText	String
                //Memo	String
                //BillNumber	String
                //KPR	String（String）
                //FHR	String
                //SKR	String
                //Bszt	Integer
                //Zfbz	Short
                //Xfbz	Short
                //Dybz	Short
                //[机动车基本字段]
                //JQBH	String
                //GFMC	String
                //GFNSRSBH	String
                //JSHJ	Double
                //SLV	Short
                //HJSE	Double
                //KHYHMC	String
                //JQBH	String
                //SFZHM	String
                //CLLX	String
                //CPXH	String
                //CD	String
                //HGZH	String
                //JKZMSH	String
                //SJDH	String
                //FDJHM	String
                //CJHM	String
                //XHDWMC	String
                //NSRSBH	String
                //DZ	String
                //DH	String
                //ZH	String
                //SWJGDM	String
                //SWJGMC	String
                //DW	String
                //XCRS	String
                detailCount = 0;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取机动车发票属性异常：", e);
            }
        }
        //以票查明細
        public void GetDetails(long index)
        {
            // Loads line index, counted from 1, of the invoice MoveToPos last loaded: into the
            // wares_ fields for kinds 0 and 2, or into ItemName and ItemPrice for kind 11. It
            // needs a connection (1100) and an index in 1 to detailCount (2101). retCode becomes 1
            // before the reader runs, and the readers catch and log their own errors.
            try
            {
                if (activeFlag)
                {
                    if (index <= 0 || index > detailCount)
                    {
                        retCode = 2101;
                        return;
                    }
                    retCode = 1;
                    switch (invKind)
                    {
                        case 0:

                            // A non-zero QDBZ reads the list lines that MoveToPosZZZP loaded.
                            if (listFlag != 0)
                            {
                                GetLists(index);
                            }
                            else
                            {
                                GetDetailsZZZP(index);
                            }
                            break;
                        case 2:

                            if (listFlag != 0)
                            {
                                GetLists(index);
                            }
                            else
                            {
                                GetDetailsZZZP(index);
                            }
                            break;
                        case 11:
                            GetDetailsHY(index);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    retCode = 1100;
                    return;
                }
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取发票明细/清单异常：", e);
            }
        }
        /// <summary>
        /// Reads one list line from listInfo into the same fields GetDetailsZZZP fills. It repeats
        /// the range check and returns silently, since GetDetails has already set retCode.
        /// </summary>
        private void GetLists(long index)
        {
            try
            {
                if (index <= 0 || index > detailCount)
                {
                    return;
                }
                DataRow dr = listInfo.Rows[(int)(index - 1)];
                wares_LineType = Convert.ToInt16(dr["FPHXZ"]);
                wares_WareName = dr["SPMC"].ToString();
                // JE and SE follow the TY/A6 rule of the invoice totals, hundredths XORed with
                // moneyElement under A6. A null SLV gives -1 under A6 and 0 otherwise.
                if (version.Equals("SBZJJKTY"))
                {
                    wares_Amount = Convert.ToDouble(dr["JE"]);
                }
                else
                {
                    wares_Amount = Convert.ToInt64(Convert.ToDouble(dr["JE"]) * 100) ^ moneyElement;
                }
                if (dr["SLV"] == DBNull.Value)
                {
                    if (version.Equals("SBZJJKA6"))
                    {
                        wares_TaxRate = -1;
                    }
                    else
                    {
                        wares_TaxRate = 0;
                    }
                }
                else
                {
                    wares_TaxRate = (short)(Convert.ToDouble(dr["SLV"]) * 100);
                }
                if (version.Equals("SBZJJKTY"))
                {
                    wares_Tax = Convert.ToDouble(dr["SE"]);
                }
                else
                {
                    wares_Tax = Convert.ToInt64(Convert.ToDouble(dr["SE"]) * 100) ^ moneyElement;
                }
                // Null quantity and unit price become 0; a null GGXH or SPSM becomes an empty
                // string.
                if (dr["SL"] == DBNull.Value)
                {
                    wares_Number = 0;
                }
                else
                {
                    wares_Number = Convert.ToDecimal(dr["SL"]);
                }
                if (dr["DJ"] == DBNull.Value)
                {
                    wares_Price = 0;
                }
                else
                {
                    wares_Price = Convert.ToDecimal(dr["DJ"]);
                }
                if (dr["GGXH"] == DBNull.Value)
                {
                    wares_Standard = string.Empty;
                }
                else
                {
                    wares_Standard = dr["GGXH"].ToString();
                }
                if (dr["SPSM"] == DBNull.Value)
                {
                    wares_TaxItem = string.Empty;
                }
                else
                {
                    wares_TaxItem = dr["SPSM"].ToString();
                }
                wares_TaxTag = Convert.ToInt16(dr["HSJBZ"]);
                // The DataRow indexer returns DBNull for a database null, and DBNull's ToString is
                // empty, so a null JLDW also ends as an empty unit.
                if (dr["JLDW"] == null)
                {
                    wares_Unit = string.Empty;
                }
                else
                {
                    wares_Unit = dr["JLDW"].ToString();
                }

                loger.Info("[申报组件接口-发票] 商品数量" + wares_Number);
                loger.Info("[申报组件接口-发票] 商品价格" + wares_Price);
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取增专增普清单异常：", e);
            }
        }
        /// <summary>
        /// Reads one line from itemInfo for an invoice without a list, relying on GetDetails for
        /// the range check. SPSM goes through ToString, which turns a null into an empty string,
        /// the same result GetLists gets with its explicit test.
        /// </summary>
        private void GetDetailsZZZP(long index)
        {
            try
            {
                DataRow dr = itemInfo.Rows[(int)(index - 1)];
                wares_LineType = Convert.ToInt16(dr["FPHXZ"]);
                wares_WareName = dr["SPMC"].ToString();
                if (version.Equals("SBZJJKTY"))
                {
                    wares_Amount = Convert.ToDouble(dr["JE"]);
                }
                else
                {
                    wares_Amount = Convert.ToInt64(Convert.ToDouble(dr["JE"]) * 100) ^ moneyElement;
                }
                if (dr["SLV"] == DBNull.Value)
                {
                    if (version.Equals("SBZJJKA6"))
                    {
                        wares_TaxRate = -1;
                    }
                    else
                    {
                        wares_TaxRate = 0;
                    }
                }
                else
                {
                    wares_TaxRate = (short)(Convert.ToDouble(dr["SLV"]) * 100);
                }
                if (version.Equals("SBZJJKTY"))
                {
                    wares_Tax = Convert.ToDouble(dr["SE"]);
                }
                else
                {
                    wares_Tax = Convert.ToInt64(Convert.ToDouble(dr["SE"]) * 100) ^ moneyElement;
                }
                if (dr["SL"] == DBNull.Value)
                {
                    wares_Number = 0;
                }
                else
                {
                    wares_Number = Convert.ToDecimal(dr["SL"]);
                }
                if (dr["DJ"] == DBNull.Value)
                {
                    wares_Price = 0;
                }
                else
                {
                    wares_Price = Convert.ToDecimal(dr["DJ"]);
                }
                if (dr["GGXH"] == DBNull.Value)
                {
                    wares_Standard = string.Empty;
                }
                else
                {
                    wares_Standard = dr["GGXH"].ToString();
                }
                wares_TaxItem = dr["SPSM"].ToString();
                wares_TaxTag = Convert.ToInt16(dr["HSJBZ"]);
                if (dr["JLDW"] == null)
                {
                    wares_Unit = string.Empty;
                }
                else
                {
                    wares_Unit = dr["JLDW"].ToString();
                }

                loger.Info("[申报组件接口-发票] 商品名称" + dr["SPMC"].ToString());
                loger.Info("[申报组件接口-发票] 商品数量_DECIMAL" + wares_Number);
                loger.Info("[申报组件接口-发票] 商品价格_DECIMAL" + wares_Price);
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取增专增普明细异常：", e);
            }
        }
        /// <summary>
        /// Reads the name and amount of one freight line from itemInfo; JE is encoded under A6 like
        /// every other amount.
        /// </summary>
        private void GetDetailsHY(long index)
        {
            try
            {
                DataRow dr = itemInfo.Rows[(int)(index - 1)];
                itemName = dr["SPMC"].ToString();
                if (version.Equals("SBZJJKTY"))
                {
                    itemPrice = Convert.ToDouble(dr["JE"]);
                }
                else
                {
                    itemPrice = Convert.ToInt64(Convert.ToDouble(dr["JE"]) * 100) ^ moneyElement;
                }

                loger.Info("[申报组件接口-发票] 商品名称" + dr["SPMC"].ToString());
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 获取货运发票明细异常：", e);
            }
        }

        //处理base64格式的字符串
        private string Base64Check(string Check)
        {
            // Decodes Base64 and reads the bytes as GBK text; an empty decoding or invalid Base64
            // gives an empty string, which never equals the tags the callers compare with.
            // ConnectKP uses it for the version file and TaxDataOut for its check text.
            try
            {
                byte[] temp = Convert.FromBase64String(Check);
                if (null != temp && temp.Length > 0)
                {
                    return System.Text.Encoding.GetEncoding("GBK").GetString(temp);
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 校验异常：", e);
                return string.Empty;
            }
        }

        //申报資料導出
        public void TaxDataOut(string Check)
        {
            try
            {
                loger.Info("In TaxDataOut");
                // Needs a connection (1100) and a Check whose decoded text equals the fixed check
                // word (4001 otherwise). retCode is set to 1 before the export dialog opens, and
                // ShowDialog blocks this call until the dialog closes.
                if (activeFlag)
                {
                    loger.Info("Active");
                    loger.Info("校验码：" + Check);
                    if (!Base64Check(Check).Equals("AISINOSBZJJK"))
                    {
                        retCode = 4001;
                        loger.Error("[申报组件接口-发票] " + retCode + ":报税资料导出校验错");
                        return;
                    }
                    retCode = 1;
                    //报税资料导出
                    BSLoginForm frm = new BSLoginForm();
                    frm.ShowDialog();
                }
                else
                {
                    loger.Info("Not Active");
                    retCode = 1100;
                    loger.Info("[申报组件接口-发票] " + retCode + ":未连接，导出未执行");
                    return;
                }
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 导出异常：", e);
            }
        }

        //发票数据下载
        public void XMLDataOut(string InvKind, string StartTime, string EndTime)
        {
            // Builds one XML document of all invoices of one kind in a date range and leaves it in
            // InvoiceDataStream. It checks neither activeFlag nor retCode: invalid input still
            // yields a document whose ERRCODE and ERRMSG carry the SX code and whose INVCOUNT is
            // empty, and any exception, including a missing card, empties the stream.
            try
            {
                bool flag = true;
                string errCode = "SX000";
                string errMsg = string.Empty;
                DateTime StartDate = new DateTime();
                DateTime EndDate = new DateTime();
                DataTable invInfo = null;

                //查询条件校验
                flag = QueryConditionCheck(InvKind, StartTime, EndTime, ref errCode, ref errMsg, ref StartDate, ref EndDate);
                // QueryConditionCheck has limited InvKind to one of s, c, f or j before it is
                // placed in the SQL, and has filled StartDate and EndDate. Unlike InvoiceDataOut,
                // all columns are read, YYSBZ is not filtered and the letter is case-sensitive.
                if (flag)
                {
                    string cmdInvoice = "SELECT * FROM XXFP WHERE FPZL= '"
                        + InvKind + "' AND KPRQ >= strftime('%Y-%m-%d', '"
                        + StartDate.ToString("yyyy-MM-dd") + "') AND KPRQ < strftime('%Y-%m-%d', '"
                        + EndDate.AddDays(1).ToString("yyyy-MM-dd") + "') ORDER BY KPRQ DESC;";

                    invInfo = SQLiteHelper.GetDataSet(cmdInvoice);
                }

                //報稅資料輸出
                XmlDocument doc = new XmlDocument();
                // The declaration names GBK, but InnerXml returns a .NET string; the bytes are
                // encoded wherever the caller writes that string.
                XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.PreserveWhitespace = false;
                doc.AppendChild(xmldecl);

                XmlElement invRoot = doc.CreateElement("SB_FWSKKP");
                doc.AppendChild(invRoot);

                // Layout: root SB_FWSKKP holds the header BTXX with tax code and machine number,
                // the query block CXXX echoing kind, dates, error code, message and count, then
                // one FPXX element per invoice.
                XmlElement invBaseInfo = doc.CreateElement("SB_FWSKKP_BTXX");
                invRoot.AppendChild(invBaseInfo);

                XmlElement nsrsbh = doc.CreateElement("SB_FWSKKP_BTXX_NSRSBH");
                // taxCard is read even when not connected. Before any OpenCard call this throws,
                // and the catch then empties the stream.
                nsrsbh.InnerText = taxCard.TaxCode;
                invBaseInfo.AppendChild(nsrsbh);

                XmlElement machine = doc.CreateElement("SB_FWSKKP_BTXX_MACHINE");
                machine.InnerText = taxCard.Machine.ToString();
                invBaseInfo.AppendChild(machine);

                XmlElement description = doc.CreateElement("SB_FWSKKP_CXXX");
                invRoot.AppendChild(description);

                XmlElement fplx = doc.CreateElement("SB_FWSKKP_CXXX_FPLX");
                fplx.InnerText = InvKind;
                description.AppendChild(fplx);

                XmlElement cxqsrq = doc.CreateElement("SB_FWSKKP_CXXX_QSRQ");
                cxqsrq.InnerText = StartTime;
                description.AppendChild(cxqsrq);

                XmlElement cxjsrq = doc.CreateElement("SB_FWSKKP_CXXX_JSRQ");
                cxjsrq.InnerText = EndTime;
                description.AppendChild(cxjsrq);

                XmlElement cxErrCode = doc.CreateElement("SB_FWSKKP_CXXX_ERRCODE");
                cxErrCode.InnerText = errCode;
                description.AppendChild(cxErrCode);

                XmlElement cxErrMsg = doc.CreateElement("SB_FWSKKP_CXXX_ERRMSG");
                cxErrMsg.InnerText = errMsg;
                description.AppendChild(cxErrMsg);

                XmlElement cxMsgCount = doc.CreateElement("SB_FWSKKP_CXXX_INVCOUNT");
                if (invInfo != null)
                {
                    cxMsgCount.InnerText = invInfo.Rows.Count.ToString();
                }
                description.AppendChild(cxMsgCount);

                if (flag && (invInfo != null))
                {
                    // Invoice nodes are added only for a valid query with a result table, each
                    // kind with its own element set.
                    switch (InvKind)
                    {
                        case "s":
                        case "c":
                            CreateZZZPXML(doc, invRoot, invInfo);
                            break;
                        case "f":
                            CreateHYXML(doc, invRoot, invInfo);
                            break;
                        case "j":
                            CreateJDCXML(doc, invRoot, invInfo);
                            break;
                        default:
                            break;
                    }
                }

                // InnerXml serialises the whole document, declaration included, into one string.
                invoiceDataStream = doc.InnerXml;
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 发票数据下载异常：", e);
                invoiceDataStream = string.Empty;
            }
        }

        //查询条件比对
        private static bool QueryConditionCheck(string InvKind, string StartTime, string EndTime, ref string errCode, ref string errMsg, ref DateTime StartDate, ref DateTime EndDate)
        {
            // Checks in order and stops at the first error: kind length (SX011), kind letter
            // (SX012), start and end length (SX021, SX023), start and end parsing (SX022, SX024),
            // end before start (SX025). errCode keeps its SX000 default on success. ParseExact
            // uses the current culture, and a null argument throws out to XMLDataOut's catch.
            if (1 != InvKind.Length)
            {
                errCode = "SX011";
                errMsg = "错误的发票类型";
                return false;
            }
            // IndexOf is case-sensitive, so S or C is rejected as unknown; with the length already
            // 1, only the four letters pass.
            if (-1 == "scfj".IndexOf(InvKind))
            {
                errCode = "SX012";
                errMsg = "无法识别的发票类型";
                return false;
            }
            if (8 != StartTime.Length)
            {
                errCode = "SX021";
                errMsg = "起始日期格式长度错误";
                return false;
            }
            if (8 != EndTime.Length)
            {
                errCode = "SX023";
                errMsg = "结束日期格式长度错误";
                return false;
            }
            try
            {
                StartDate = DateTime.ParseExact(StartTime, "yyyyMMdd", null);
            }
            catch
            {
                errCode = "SX022";
                errMsg = "起始日期错误，无法转换的日期格式";
                return false;
            }
            try
            {
                EndDate = DateTime.ParseExact(EndTime, "yyyyMMdd", null);
            }
            catch
            {
                errCode = "SX024";
                errMsg = "结束日期错误，无法转换的日期格式";
                return false;
            }
            if (EndDate < StartDate)
            {
                errCode = "SX025";
                errMsg = "结束日期早于起始日期";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends one FPXX element per invoice of kind s or c with the shared fields, buyer,
        /// seller, totals and QDBZ, then an SPMX block with its detail lines and an SPQD block that
        /// holds list lines only when QDBZ is non-zero and stays empty otherwise. Each invoice
        /// costs one or two extra queries.
        /// </summary>
        private void CreateZZZPXML(XmlDocument doc, XmlElement invRoot, DataTable invInfo)
        {
            for (int i = 0; i < invInfo.Rows.Count; ++i)
            {
                DataRow CurrInv = invInfo.Rows[i];

                XmlElement invNode = doc.CreateElement("SB_FWSKKP_FPXX");
                invRoot.AppendChild(invNode);

                XmlElement invInfoTypecode = doc.CreateElement("SB_FWSKKP_FPXX_FPDM");
                invInfoTypecode.InnerText = CurrInv["FPDM"].ToString();
                invNode.AppendChild(invInfoTypecode);

                XmlElement invInfoInvNo = doc.CreateElement("SB_FWSKKKP_FPXX_FPHM");
                invInfoInvNo.InnerText = CurrInv["FPHM"].ToString();
                invNode.AppendChild(invInfoInvNo);

                XmlElement invInfoInvDate = doc.CreateElement("SB_FWSKKP_FPXX_KPRQ");
                // KPRQ is parsed again and written as yyyy-MM-dd HH:mm:ss with a 24-hour clock.
                invInfoInvDate.InnerText = String.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(CurrInv["KPRQ"].ToString()));
                invNode.AppendChild(invInfoInvDate);

                XmlElement invInfoMemoText = doc.CreateElement("SB_FWSKKP_FPXX_MW");
                invInfoMemoText.InnerText = string.Empty;
                invNode.AppendChild(invInfoMemoText);

                string invInfoDecypheringMemo = string.Empty;
                if (CurrInv["BZ"] == DBNull.Value)
                {
                    invInfoDecypheringMemo = string.Empty;
                }
                else
                {
                    byte[] temp = Convert.FromBase64String(CurrInv["BZ"].ToString());
                    if (null != temp && temp.Length > 0)
                    {
                        invInfoDecypheringMemo = System.Text.Encoding.GetEncoding("GBK").GetString(temp);
                    }
                    else
                    {
                        invInfoDecypheringMemo = string.Empty;
                    }
                }
                XmlElement invInfoBz = doc.CreateElement("SB_FWSKKP_FPXX_BZ");
                invInfoBz.InnerText = invInfoDecypheringMemo;
                invNode.AppendChild(invInfoBz);


                XmlElement invInfoKPR = doc.CreateElement("SB_FWSKKP_FPXX_KPR");
                invInfoKPR.InnerText = CurrInv["KPR"].ToString();
                invNode.AppendChild(invInfoKPR);

                XmlElement invInfoFHR = doc.CreateElement("SB_FWSKKP_FPXX_FHR");
                invInfoFHR.InnerText = CurrInv["FHR"].ToString();
                invNode.AppendChild(invInfoFHR);

                XmlElement invInfoSKR = doc.CreateElement("SB_FWSKKP_FPXX_SKR");
                invInfoSKR.InnerText = CurrInv["SKR"].ToString();
                invNode.AppendChild(invInfoSKR);

                XmlElement invInfoBSZT = doc.CreateElement("SB_FWSKKP_FPXX_BSZT");
                if (CurrInv["BSZT"] == DBNull.Value)
                {
                    invInfoBSZT.InnerText = "0";
                }
                else
                {
                    invInfoBSZT.InnerText = Convert.ToInt32(CurrInv["BSZT"]).ToString();
                }
                invNode.AppendChild(invInfoBSZT);

                XmlElement invInfoZFBZ = doc.CreateElement("SB_FWSKKP_FPXX_ZFBZ");
                invInfoZFBZ.InnerText = Convert.ToInt16(CurrInv["ZFBZ"]).ToString();
                invNode.AppendChild(invInfoZFBZ);

                XmlElement invInfoXFBZ = doc.CreateElement("SB_FWSKKP_FPXX_XFBZ");
                invInfoXFBZ.InnerText = Convert.ToInt16(CurrInv["XFBZ"]).ToString();
                invNode.AppendChild(invInfoXFBZ);

                XmlElement invInfoDYBZ = doc.CreateElement("SB_FWSKKP_FPXX_DYBZ");
                invInfoDYBZ.InnerText = Convert.ToInt16(CurrInv["DYBZ"]).ToString();
                invNode.AppendChild(invInfoDYBZ);

                XmlElement invInfoBJH = doc.CreateElement("SB_FWSKKP_FPXX_XSDJBH");
                invInfoBJH.InnerText = CurrInv["XSDJBH"].ToString();
                invNode.AppendChild(invInfoBJH);

                XmlElement invInfoGFMC = doc.CreateElement("SB_FWSKKP_FPXX_GFMC");
                invInfoGFMC.InnerText = CurrInv["GFMC"].ToString();
                invNode.AppendChild(invInfoGFMC);

                XmlElement invInfoGFSH = doc.CreateElement("SB_FWSKKP_FPXX_GFSBH");

                // The buyer tax code is Base64-coded under A6, as in MoveToPosZZZP.
                if (version.Equals("SBZJJKA6"))
                {
                    invInfoGFSH.InnerText = base64coder(CurrInv["GFSH"].ToString());
                }
                else
                {
                    invInfoGFSH.InnerText = CurrInv["GFSH"].ToString();
                }
                invNode.AppendChild(invInfoGFSH);

                XmlElement invInfoGFDZDH = doc.CreateElement("SB_FWSKKP_FPXX_GFDZDH");
                invInfoGFDZDH.InnerText = CurrInv["GFDZDH"].ToString();
                invNode.AppendChild(invInfoGFDZDH);

                XmlElement invInfoGFYHZH = doc.CreateElement("SB_FWSKKP_FPXX_GFYHZH");
                invInfoGFYHZH.InnerText = CurrInv["GFYHZH"].ToString();
                invNode.AppendChild(invInfoGFYHZH);

                XmlElement invInfoXFMC = doc.CreateElement("SB_FWSKKP_FPXX_XFMC");
                invInfoXFMC.InnerText = CurrInv["XFMC"].ToString();
                invNode.AppendChild(invInfoXFMC);

                XmlElement invInfoXFSBH = doc.CreateElement("SB_FWSKKP_FPXX_XFSBH");
                invInfoXFSBH.InnerText = CurrInv["XFSH"].ToString();
                invNode.AppendChild(invInfoXFSBH);

                XmlElement invInfoXFDZDH = doc.CreateElement("SB_FWSKKP_FPXX_XFDZDH");
                invInfoXFDZDH.InnerText = CurrInv["XFDZDH"].ToString();
                invNode.AppendChild(invInfoXFDZDH);

                XmlElement invInfoXFYHZH = doc.CreateElement("SB_FWSKKP_FPXX_XFYHZH");
                invInfoXFYHZH.InnerText = CurrInv["XFYHZH"].ToString();
                invNode.AppendChild(invInfoXFYHZH);

                XmlElement invInfoWareMsg = doc.CreateElement("SB_FWSKKP_FPXX_ZYSPMC");
                invInfoWareMsg.InnerText = CurrInv["ZYSPMC"].ToString();
                invNode.AppendChild(invInfoWareMsg);

                XmlElement invInfoAmount = doc.CreateElement("SB_FWSKKP_FPXX_HJJE");
                // Totals follow the TY/A6 rule; under A6 the XORed hundredths value is written as
                // a whole number.
                if (version.Equals("SBZJJKTY"))
                {
                    invInfoAmount.InnerText = String.Format("{0:0.00}", CurrInv["HJJE"].ToString());
                }
                else
                {
                    invInfoAmount.InnerText = String.Format("{0:0.00}", Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(CurrInv["HJJE"]) * 100) ^ moneyElement).ToString());
                }
                invNode.AppendChild(invInfoAmount);

                XmlElement invInfoTaxRate = doc.CreateElement("SB_FWSKKP_FPXX_SLV");
                // A null invoice SLV is written as the text 多税率; otherwise SLV times 100 is
                // written as a double, without the truncation the properties use.
                if (CurrInv["SLV"] == DBNull.Value)
                {
                    invInfoTaxRate.InnerText = "多税率";
                }
                else
                {
                    invInfoTaxRate.InnerText = (Convert.ToDouble(CurrInv["SLV"].ToString()) * 100).ToString();
                }
                invNode.AppendChild(invInfoTaxRate);

                XmlElement invInfoTax = doc.CreateElement("SB_FWSKKP_FPXX_HJSE");
                if (version.Equals("SBZJJKTY"))
                {
                    invInfoTax.InnerText = String.Format("{0:0.00}", CurrInv["HJSE"].ToString());
                }
                else
                {
                    invInfoTax.InnerText = String.Format("{0:0.00}", Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(CurrInv["HJSE"]) * 100) ^ moneyElement).ToString());
                }
                invNode.AppendChild(invInfoTax);

                XmlElement invInfoListFlag = doc.CreateElement("SB_FWSKKP_FPXX_QDBZ");
                invInfoListFlag.InnerText = Convert.ToInt16(CurrInv["QDBZ"]).ToString();
                invNode.AppendChild(invInfoListFlag);

                XmlElement invInfoMX = doc.CreateElement("SB_FWSKKP_FPXX_SPMX");
                invNode.AppendChild(invInfoMX);

                string cmdInvoiceMX = null;
                DataTable invInfoItemInfo = null;
                // Detail lines are matched by FPDM and FPHM only, without the kind letter
                // MoveToPosZZZP adds, and sorted by FPMXXH.
                cmdInvoiceMX = "SELECT FPHXZ, SPMC, JE, SLV, SE, SL, DJ, GGXH, SPSM, HSJBZ, JLDW FROM XXFP_MX WHERE FPDM = '" + SqlQuote(CurrInv["FPDM"].ToString())
                    + "' AND FPHM = '" + SqlQuote(CurrInv["FPHM"].ToString()) + "' ORDER BY FPMXXH ASC;";
                invInfoItemInfo = SQLiteHelper.GetDataSet(cmdInvoiceMX);
                CreateZZZPMXQDXML(doc, invInfoMX, invInfoItemInfo, false);

                XmlElement invInfoQD = doc.CreateElement("SB_FWSKKP_FPXX_SPQD");
                invNode.AppendChild(invInfoQD);
                // Convert.ToBoolean treats any non-zero QDBZ as a list invoice.
                if (Convert.ToBoolean(CurrInv["QDBZ"]))
                {
                    cmdInvoiceMX = "SELECT FPHXZ, SPMC, JE, SLV, SE, SL, DJ, GGXH, SPSM, HSJBZ, JLDW FROM XXFP_XHQD WHERE FPDM = '" + SqlQuote(CurrInv["FPDM"].ToString())
                        + "' AND FPHM = '" + SqlQuote(CurrInv["FPHM"].ToString()) + "' ORDER BY FPMXXH ASC;";
                    invInfoItemInfo = SQLiteHelper.GetDataSet(cmdInvoiceMX);
                    CreateZZZPMXQDXML(doc, invInfoQD, invInfoItemInfo, true);
                }
            }
        }

        /// <summary>
        /// Appends one FPXX element per freight invoice, naming the reused columns by their freight
        /// roles: GFMC and GFSH as SJSPFMC and SJSPFSBH, XFMC and XFSH as CYRMC and CYRSBH, GFDZDH
        /// and CM as SHRMC and SHRSBH, XFDZDH and TYDH as FHRMC and FHRSBH, XFYHZH as QYD. Its SPMX
        /// block holds each line's SPMC and JE, matched on FPDM and FPHM.
        /// </summary>
        private void CreateHYXML(XmlDocument doc, XmlElement invRoot, DataTable invInfo)
        {
            for (int i = 0; i < invInfo.Rows.Count; ++i)
            {
                DataRow CurrInv = invInfo.Rows[i];

                XmlElement invNode = doc.CreateElement("SB_FWSKKP_FPXX");
                invRoot.AppendChild(invNode);

                XmlElement invInfoTypecode = doc.CreateElement("SB_FWSKKP_FPXX_FPDM");
                invInfoTypecode.InnerText = CurrInv["FPDM"].ToString();
                invNode.AppendChild(invInfoTypecode);

                XmlElement invInfoInvNo = doc.CreateElement("SB_FWSKKKP_FPXX_FPHM");
                invInfoInvNo.InnerText = CurrInv["FPHM"].ToString();
                invNode.AppendChild(invInfoInvNo);

                XmlElement invInfoInvDate = doc.CreateElement("SB_FWSKKP_FPXX_KPRQ");
                invInfoInvDate.InnerText = String.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(CurrInv["KPRQ"].ToString()));
                invNode.AppendChild(invInfoInvDate);

                XmlElement invInfoMemoText = doc.CreateElement("SB_FWSKKP_FPXX_MW");
                invInfoMemoText.InnerText = string.Empty;
                invNode.AppendChild(invInfoMemoText);

                string invInfoDecypheringMemo = string.Empty;
                if (CurrInv["BZ"] == DBNull.Value)
                {
                    invInfoDecypheringMemo = string.Empty;
                }
                else
                {
                    byte[] temp = Convert.FromBase64String(CurrInv["BZ"].ToString());
                    if (null != temp && temp.Length > 0)
                    {
                        invInfoDecypheringMemo = System.Text.Encoding.GetEncoding("GBK").GetString(temp);
                    }
                    else
                    {
                        invInfoDecypheringMemo = string.Empty;
                    }
                }
                XmlElement invInfoBz = doc.CreateElement("SB_FWSKKP_FPXX_BZ");
                invInfoBz.InnerText = invInfoDecypheringMemo;
                invNode.AppendChild(invInfoBz);

                XmlElement invInfoKPR = doc.CreateElement("SB_FWSKKP_FPXX_KPR");
                invInfoKPR.InnerText = CurrInv["KPR"].ToString();
                invNode.AppendChild(invInfoKPR);

                XmlElement invInfoFHR = doc.CreateElement("SB_FWSKKP_FPXX_FHR");
                invInfoFHR.InnerText = CurrInv["FHR"].ToString();
                invNode.AppendChild(invInfoFHR);

                XmlElement invInfoSKR = doc.CreateElement("SB_FWSKKP_FPXX_SKR");
                invInfoSKR.InnerText = CurrInv["SKR"].ToString();
                invNode.AppendChild(invInfoSKR);

                XmlElement invInfoBSZT = doc.CreateElement("SB_FWSKKP_FPXX_BSZT");
                if (CurrInv["BSZT"] == DBNull.Value)
                {
                    invInfoBSZT.InnerText = "0";
                }
                else
                {
                    invInfoBSZT.InnerText = Convert.ToInt32(CurrInv["BSZT"]).ToString();
                }
                invNode.AppendChild(invInfoBSZT);

                XmlElement invInfoZFBZ = doc.CreateElement("SB_FWSKKP_FPXX_ZFBZ");
                invInfoZFBZ.InnerText = Convert.ToInt16(CurrInv["ZFBZ"]).ToString();
                invNode.AppendChild(invInfoZFBZ);

                XmlElement invInfoXFBZ = doc.CreateElement("SB_FWSKKP_FPXX_XFBZ");
                invInfoXFBZ.InnerText = Convert.ToInt16(CurrInv["XFBZ"]).ToString();
                invNode.AppendChild(invInfoXFBZ);

                XmlElement invInfoDYBZ = doc.CreateElement("SB_FWSKKP_FPXX_DYBZ");
                invInfoDYBZ.InnerText = Convert.ToInt16(CurrInv["DYBZ"]).ToString();
                invNode.AppendChild(invInfoDYBZ);

                XmlElement invInfoBJH = doc.CreateElement("SB_FWSKKP_FPXX_XSDJBH");
                invInfoBJH.InnerText = CurrInv["XSDJBH"].ToString();
                invNode.AppendChild(invInfoBJH);

                XmlElement invInfoGFMC = doc.CreateElement("SB_FWSKKP_FPXX_SJSPFMC");
                invInfoGFMC.InnerText = CurrInv["GFMC"].ToString();
                invNode.AppendChild(invInfoGFMC);


                XmlElement invInfoGFSH = doc.CreateElement("SB_FWSKKP_FPXX_SJSPFSBH");

                if (version.Equals("SBZJJKA6"))
                {
                    invInfoGFSH.InnerText = base64coder(CurrInv["GFSH"].ToString());
                }
                else
                {
                    invInfoGFSH.InnerText = CurrInv["GFSH"].ToString();
                }
                invNode.AppendChild(invInfoGFSH);

                XmlElement invInfoXFMC = doc.CreateElement("SB_FWSKKP_FPXX_CYRMC");
                invInfoXFMC.InnerText = CurrInv["XFMC"].ToString();
                invNode.AppendChild(invInfoXFMC);

                XmlElement invInfoXFSH = doc.CreateElement("SB_FWSKKP_FPXX_CYRSBH");
                invInfoXFSH.InnerText = CurrInv["XFSH"].ToString();
                invNode.AppendChild(invInfoXFSH);

                XmlElement invInfoGFDZDH = doc.CreateElement("SB_FWSKKP_FPXX_SHRMC");
                invInfoGFDZDH.InnerText = CurrInv["GFDZDH"].ToString();
                invNode.AppendChild(invInfoGFDZDH);

                XmlElement invInfoSHRSBH = doc.CreateElement("SB_FWSKKP_FPXX_SHRSBH");
                invInfoSHRSBH.InnerText = CurrInv["CM"].ToString();
                invNode.AppendChild(invInfoSHRSBH);

                XmlElement invInfoXFDZDH = doc.CreateElement("SB_FWSKKP_FPXX_FHRMC");
                invInfoXFDZDH.InnerText = CurrInv["XFDZDH"].ToString();
                invNode.AppendChild(invInfoXFDZDH);

                XmlElement invInfoGFYHZH = doc.CreateElement("SB_FWSKKP_FPXX_FHRSBH");
                invInfoGFYHZH.InnerText = CurrInv["TYDH"].ToString();
                invNode.AppendChild(invInfoGFYHZH);

                XmlElement invInfoXFYHZH = doc.CreateElement("SB_FWSKKP_FPXX_QYD");
                invInfoXFYHZH.InnerText = CurrInv["XFYHZH"].ToString();
                invNode.AppendChild(invInfoXFYHZH);

                XmlElement cyhwxx = doc.CreateElement("SB_FWSKKP_FPXX_YSHWXX");
                // A null YSHWXX reads as an empty string, which decodes to zero bytes, so the
                // element is appended empty; text that isn't Base64 throws and empties the whole
                // stream.
                byte[] cargoTemp = Convert.FromBase64String(CurrInv["YSHWXX"].ToString());
                if (null != cargoTemp && cargoTemp.Length > 0)
                {
                    cyhwxx.InnerText = System.Text.Encoding.GetEncoding("GBK").GetString(cargoTemp);
                }

                invNode.AppendChild(cyhwxx);

                XmlElement invInfoAmount = doc.CreateElement("SB_FWSKKP_FPXX_HJJE");
                if (version.Equals("SBZJJKTY"))
                {
                    invInfoAmount.InnerText = String.Format("{0:0.00}", CurrInv["HJJE"].ToString());
                }
                else
                {
                    invInfoAmount.InnerText = String.Format("{0:0.00}", Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(CurrInv["HJJE"]) * 100) ^ moneyElement).ToString());
                }
                invNode.AppendChild(invInfoAmount);

                XmlElement invInfoTaxRate = doc.CreateElement("SB_FWSKKP_FPXX_SLV");
                if (CurrInv["SLV"] == DBNull.Value)
                {
                    invInfoTaxRate.InnerText = "多税率";
                }
                else
                {
                    invInfoTaxRate.InnerText = (Convert.ToDouble(CurrInv["SLV"].ToString()) * 100).ToString();
                }
                invNode.AppendChild(invInfoTaxRate);

                XmlElement invInfoTax = doc.CreateElement("SB_FWSKKP_FPXX_HJSE");
                if (version.Equals("SBZJJKTY"))
                {
                    invInfoTax.InnerText = String.Format("{0:0.00}", CurrInv["HJSE"].ToString());
                }
                else
                {
                    invInfoTax.InnerText = String.Format("{0:0.00}", Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(CurrInv["HJSE"]) * 100) ^ moneyElement).ToString());
                }

                invNode.AppendChild(invInfoTax);

                // JQBH, QYD, YYZZH, GFYHZH and HYBM are written as JQBH, CZCH, CCDW, SWJGMC and
                // SWJGDM.
                XmlElement invInfoMachine = doc.CreateElement("SB_FWSKKP_FPXX_JQBH");
                invInfoMachine.InnerText = CurrInv["JQBH"].ToString();
                invNode.AppendChild(invInfoMachine);

                XmlElement invInfoNumber = doc.CreateElement("SB_FWSKKP_FPXX_CZCH");
                invInfoNumber.InnerText = CurrInv["QYD"].ToString();
                invNode.AppendChild(invInfoNumber);

                XmlElement invInfoLoad = doc.CreateElement("SB_FWSKKP_FPXX_CCDW");
                invInfoLoad.InnerText = CurrInv["YYZZH"].ToString();
                invNode.AppendChild(invInfoLoad);


                XmlElement invInfoSwjgdm = doc.CreateElement("SB_FWSKKP_FPXX_SWJGMC");
                invInfoSwjgdm.InnerText = CurrInv["GFYHZH"].ToString();
                invNode.AppendChild(invInfoSwjgdm);

                XmlElement invInfoSwjgdm2 = doc.CreateElement("SB_FWSKKP_FPXX_SWJGDM");
                invInfoSwjgdm2.InnerText = CurrInv["HYBM"].ToString();
                invNode.AppendChild(invInfoSwjgdm2);

                XmlElement invInfoMX = doc.CreateElement("SB_FWSKKP_FPXX_SPMX");
                invNode.AppendChild(invInfoMX);

                string cmdInvoiceMX = "SELECT SPMC, JE FROM XXFP_MX WHERE FPDM = '" + SqlQuote(CurrInv["FPDM"].ToString())
                    + "' AND FPHM = '" + SqlQuote(CurrInv["FPHM"].ToString()) + "';";
                DataTable invInfoItemInfo = SQLiteHelper.GetDataSet(cmdInvoiceMX);
                CreateHYMXXML(doc, invInfoMX, invInfoItemInfo);
            }
        }

        /// <summary>
        /// Appends one FPXX element per motor vehicle invoice with the same column mapping as
        /// MoveToPos_JDC and no line blocks.
        /// </summary>
        private void CreateJDCXML(XmlDocument doc, XmlElement invRoot, DataTable invInfo)
        {
            for (int i = 0; i < invInfo.Rows.Count; ++i)
            {
                DataRow CurrInv = invInfo.Rows[i];

                XmlElement invNode = doc.CreateElement("SB_FWSKKP_FPXX");
                invRoot.AppendChild(invNode);

                XmlElement invInfoTypecode = doc.CreateElement("SB_FWSKKP_FPXX_FPDM");
                invInfoTypecode.InnerText = CurrInv["FPDM"].ToString();
                invNode.AppendChild(invInfoTypecode);

                XmlElement invInfoInvNo = doc.CreateElement("SB_FWSKKKP_FPXX_FPHM");
                invInfoInvNo.InnerText = CurrInv["FPHM"].ToString();
                invNode.AppendChild(invInfoInvNo);

                XmlElement invInfoInvDate = doc.CreateElement("SB_FWSKKP_FPXX_KPRQ");
                invInfoInvDate.InnerText = String.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(CurrInv["KPRQ"].ToString()));
                invNode.AppendChild(invInfoInvDate);

                XmlElement invInfoMemoText = doc.CreateElement("SB_FWSKKP_FPXX_MW");
                invInfoMemoText.InnerText = string.Empty;
                invNode.AppendChild(invInfoMemoText);

                string invInfoDecypheringMemo = string.Empty;
                if (CurrInv["BZ"] == DBNull.Value)
                {
                    invInfoDecypheringMemo = string.Empty;
                }
                else
                {
                    byte[] temp = Convert.FromBase64String(CurrInv["BZ"].ToString());
                    if (null != temp && temp.Length > 0)
                    {
                        invInfoDecypheringMemo = System.Text.Encoding.GetEncoding("GBK").GetString(temp);
                    }
                    else
                    {
                        invInfoDecypheringMemo = string.Empty;
                    }
                }
                XmlElement invInfoBz = doc.CreateElement("SB_FWSKKP_FPXX_BZ");
                invInfoBz.InnerText = invInfoDecypheringMemo;
                invNode.AppendChild(invInfoBz);

                XmlElement invInfoKPR = doc.CreateElement("SB_FWSKKP_FPXX_KPR");
                invInfoKPR.InnerText = CurrInv["KPR"].ToString();
                invNode.AppendChild(invInfoKPR);

                XmlElement invInfoFHR = doc.CreateElement("SB_FWSKKP_FPXX_FHR");
                invInfoFHR.InnerText = CurrInv["FHR"].ToString();
                invNode.AppendChild(invInfoFHR);

                XmlElement invInfoSKR = doc.CreateElement("SB_FWSKKP_FPXX_SKR");
                invInfoSKR.InnerText = CurrInv["SKR"].ToString();
                invNode.AppendChild(invInfoSKR);

                XmlElement invInfoBSZT = doc.CreateElement("SB_FWSKKP_FPXX_BSZT");
                if (CurrInv["BSZT"] == DBNull.Value)
                {
                    invInfoBSZT.InnerText = "0";
                }
                else
                {
                    invInfoBSZT.InnerText = Convert.ToInt32(CurrInv["BSZT"]).ToString();
                }
                invNode.AppendChild(invInfoBSZT);

                XmlElement invInfoZFBZ = doc.CreateElement("SB_FWSKKP_FPXX_ZFBZ");
                invInfoZFBZ.InnerText = Convert.ToInt16(CurrInv["ZFBZ"]).ToString();
                invNode.AppendChild(invInfoZFBZ);

                XmlElement invInfoXFBZ = doc.CreateElement("SB_FWSKKP_FPXX_XFBZ");
                invInfoXFBZ.InnerText = Convert.ToInt16(CurrInv["XFBZ"]).ToString();
                invNode.AppendChild(invInfoXFBZ);

                XmlElement invInfoDYBZ = doc.CreateElement("SB_FWSKKP_FPXX_DYBZ");
                invInfoDYBZ.InnerText = Convert.ToInt16(CurrInv["DYBZ"]).ToString();
                invNode.AppendChild(invInfoDYBZ);

                XmlElement invInfoBJH = doc.CreateElement("SB_FWSKKP_FPXX_XSDJBH");
                invInfoBJH.InnerText = CurrInv["XSDJBH"].ToString();
                invNode.AppendChild(invInfoBJH);

                XmlElement invInfoJQBH = doc.CreateElement("SB_FWSKKP_FPXX_JQBH");
                invInfoJQBH.InnerText = CurrInv["JQBH"].ToString();
                invNode.AppendChild(invInfoJQBH);

                XmlElement invInfoGFMC = doc.CreateElement("SB_FWSKKP_FPXX_GFMC");
                invInfoGFMC.InnerText = CurrInv["GFMC"].ToString();
                invNode.AppendChild(invInfoGFMC);

                XmlElement invInfoGFSH = doc.CreateElement("SB_FWSKKP_FPXX_GFSBH");

                if (version.Equals("SBZJJKA6"))
                {
                    invInfoGFSH.InnerText = base64coder(CurrInv["GFSH"].ToString());
                }
                else
                {
                    invInfoGFSH.InnerText = CurrInv["GFSH"].ToString();
                }
                invNode.AppendChild(invInfoGFSH);

                XmlElement invInfoSCCJMC = doc.CreateElement("SB_FWSKKP_FPXX_SCCJMC");
                invInfoSCCJMC.InnerText = CurrInv["SCCJMC"].ToString();
                invNode.AppendChild(invInfoSCCJMC);

                XmlElement invInfoSFZHM = doc.CreateElement("SB_FWSKKP_FPXX_SFZHM");
                invInfoSFZHM.InnerText = CurrInv["XSBM"].ToString();
                invNode.AppendChild(invInfoSFZHM);

                XmlElement invInfoCLLX = doc.CreateElement("SB_FWSKKP_FPXX_CLLX");
                invInfoCLLX.InnerText = CurrInv["GFDZDH"].ToString();
                invNode.AppendChild(invInfoCLLX);

                XmlElement invInfoCPXH = doc.CreateElement("SB_FWSKKP_FPXX_CPXH");
                invInfoCPXH.InnerText = CurrInv["XFDZ"].ToString();
                invNode.AppendChild(invInfoCPXH);

                XmlElement invInfoCD = doc.CreateElement("SB_FWSKKP_FPXX_CD");
                invInfoCD.InnerText = CurrInv["KHYHMC"].ToString();
                invNode.AppendChild(invInfoCD);

                XmlElement invInfoHGZH = doc.CreateElement("SB_FWSKKP_FPXX_HGZH");
                invInfoHGZH.InnerText = CurrInv["CM"].ToString();
                invNode.AppendChild(invInfoHGZH);

                XmlElement invInfoJKZMSH = doc.CreateElement("SB_FWSKKP_FPXX_JKZMSH");
                invInfoJKZMSH.InnerText = CurrInv["TYDH"].ToString();
                invNode.AppendChild(invInfoJKZMSH);

                XmlElement invInfoSJDH = doc.CreateElement("SB_FWSKKP_FPXX_SJDH");
                invInfoSJDH.InnerText = CurrInv["QYD"].ToString();
                invNode.AppendChild(invInfoSJDH);

                XmlElement invInfoFDJHM = doc.CreateElement("SB_FWSKKP_FPXX_FDJHM");
                invInfoFDJHM.InnerText = CurrInv["ZHD"].ToString();
                invNode.AppendChild(invInfoFDJHM);

                XmlElement invInfoCJHM = doc.CreateElement("SB_FWSKKP_FPXX_CJHM");
                invInfoCJHM.InnerText = CurrInv["XHD"].ToString();
                invNode.AppendChild(invInfoCJHM);

                XmlElement invInfoXHDWMC = doc.CreateElement("SB_FWSKKP_FPXX_XHDWMC");
                invInfoXHDWMC.InnerText = CurrInv["XFMC"].ToString();
                invNode.AppendChild(invInfoXHDWMC);

                XmlElement invInfoXHDWMH = doc.CreateElement("SB_FWSKKP_FPXX_XFSBH");
                invInfoXHDWMH.InnerText = CurrInv["XFSH"].ToString();
                invNode.AppendChild(invInfoXHDWMH);

                XmlElement invInfoDZ = doc.CreateElement("SB_FWSKKP_FPXX_DZ");
                invInfoDZ.InnerText = CurrInv["XFDZDH"].ToString();
                invNode.AppendChild(invInfoDZ);

                XmlElement invInfoDH = doc.CreateElement("SB_FWSKKP_FPXX_DH");
                invInfoDH.InnerText = CurrInv["XFDH"].ToString();
                invNode.AppendChild(invInfoDH);

                XmlElement invInfoKHYHMC = doc.CreateElement("SB_FWSKKP_FPXX_KHYHMC");
                invInfoKHYHMC.InnerText = CurrInv["XFYHZH"].ToString();
                invNode.AppendChild(invInfoKHYHMC);

                XmlElement invInfoZH = doc.CreateElement("SB_FWSKKP_FPXX_ZH");
                invInfoZH.InnerText = CurrInv["KHYHZH"].ToString();
                invNode.AppendChild(invInfoZH);

                // Under A6 the sum is scaled and XORed as a whole, so HJJE 100 and HJSE 13 give
                // 11300 ^ moneyElement, not a combination of the separately encoded parts.
                double GetAmount = 0;
                double GetTax = 0;
                GetAmount = Convert.ToDouble(CurrInv["HJJE"]);
                GetTax = Convert.ToDouble(CurrInv["HJSE"]);
                XmlElement invInfoAmount = doc.CreateElement("SB_FWSKKP_FPXX_JSHJ");
                if (version.Equals("SBZJJKTY"))
                {
                    invInfoAmount.InnerText = String.Format("{0:0.00}", (GetAmount + GetTax).ToString());
                }
                else
                {
                    invInfoAmount.InnerText = String.Format("{0:0.00}", Convert.ToDouble(Convert.ToInt64((GetAmount + GetTax) * 100) ^ moneyElement).ToString());
                }

                invNode.AppendChild(invInfoAmount);

                XmlElement invInfoTaxRate = doc.CreateElement("SB_FWSKKP_FPXX_SLV");
                // SLV uses the same 多税率 text as the other kinds when the column is null.
                if (CurrInv["SLV"] == DBNull.Value)
                {
                    invInfoTaxRate.InnerText = "多税率";
                }
                else
                {
                    invInfoTaxRate.InnerText = (Convert.ToDouble(CurrInv["SLV"].ToString()) * 100).ToString();
                }
                invNode.AppendChild(invInfoTaxRate);

                XmlElement invInfoTax = doc.CreateElement("SB_FWSKKP_FPXX_HJSE");
                if (version.Equals("SBZJJKTY"))
                {
                    invInfoTax.InnerText = String.Format("{0:0.00}", CurrInv["HJSE"].ToString());
                }
                else
                {
                    invInfoTax.InnerText = String.Format("{0:0.00}", Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(CurrInv["HJSE"]) * 100) ^ moneyElement).ToString());
                }
                invNode.AppendChild(invInfoTax);

                XmlElement invInfoSwjgdm = doc.CreateElement("SB_FWSKKP_FPXX_SWJGDM");
                invInfoSwjgdm.InnerText = CurrInv["HYBM"].ToString();
                invNode.AppendChild(invInfoSwjgdm);

                XmlElement invInfoSwjgdm2 = doc.CreateElement("SB_FWSKKP_FPXX_SWJGMC");
                invInfoSwjgdm2.InnerText = CurrInv["GFYHZH"].ToString();
                invNode.AppendChild(invInfoSwjgdm2);

                XmlElement invInfoDW = doc.CreateElement("SB_FWSKKP_FPXX_DW");
                invInfoDW.InnerText = CurrInv["YYZZH"].ToString();
                invNode.AppendChild(invInfoDW);

                XmlElement invInfoXCRS = doc.CreateElement("SB_FWSKKP_FPXX_XCRS");
                invInfoXCRS.InnerText = CurrInv["MDD"].ToString();
                invNode.AppendChild(invInfoXCRS);
            }
        }

        /// <summary>
        /// Writes one element per row of mxqdInfo under mxRoot. isFPQD only chooses the element
        /// names, SPQD_QDXX for list lines and SPMX_MXXX for detail lines; the content rules are
        /// the same for both.
        /// </summary>
        private void CreateZZZPMXQDXML(XmlDocument doc, XmlElement mxRoot, DataTable mxqdInfo, Boolean isFPQD)
        {
            for (int i = 0; i < mxqdInfo.Rows.Count; ++i)
            {
                DataRow mxCurrInv = mxqdInfo.Rows[i];

                XmlElement mxInfo;
                if (isFPQD)
                {
                    mxInfo = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX");
                }
                else
                {
                    mxInfo = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX");
                }
                mxRoot.AppendChild(mxInfo);

                XmlElement mxInfoSPHXZ;
                if (isFPQD)
                {
                    mxInfoSPHXZ = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_SPHXZ");

                }
                else
                {
                    mxInfoSPHXZ = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_SPHXZ");
                }
                // FPHXZ and HSJBZ are written as shorts, so a value that doesn't convert throws
                // and empties the whole stream.
                mxInfoSPHXZ.InnerText = Convert.ToInt16(mxCurrInv["FPHXZ"]).ToString();
                mxInfo.AppendChild(mxInfoSPHXZ);

                XmlElement mxInfoSPMC;
                if (isFPQD)
                {
                    mxInfoSPMC = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_SPMC");

                }
                else
                {
                    mxInfoSPMC = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_SPMC");
                }
                mxInfoSPMC.InnerText = mxCurrInv["SPMC"].ToString();
                mxInfo.AppendChild(mxInfoSPMC);

                XmlElement mxInfoJE;
                if (isFPQD)
                {
                    mxInfoJE = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_JE");

                }
                else
                {
                    mxInfoJE = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_JE");
                }
                if (version.Equals("SBZJJKTY"))
                {
                    mxInfoJE.InnerText = Convert.ToDouble(mxCurrInv["JE"]).ToString();
                }
                else
                {
                    mxInfoJE.InnerText = Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(mxCurrInv["JE"]) * 100) ^ moneyElement).ToString();
                }
                mxInfo.AppendChild(mxInfoJE);

                XmlElement mxInfoSLV;
                if (isFPQD)
                {
                    mxInfoSLV = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_SLV");

                }
                else
                {
                    mxInfoSLV = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_SLV");
                }
                mxInfoSLV.InnerText = (Convert.ToDouble(mxCurrInv["SLV"]) * 100).ToString();
                mxInfo.AppendChild(mxInfoSLV);

                XmlElement mxInfoSE;
                if (isFPQD)
                {
                    mxInfoSE = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_SE");

                }
                else
                {
                    mxInfoSE = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_SE");
                }
                if (version.Equals("SBZJJKTY"))
                {
                    mxInfoSE.InnerText = Convert.ToDouble(mxCurrInv["SE"]).ToString();
                }
                else
                {
                    mxInfoSE.InnerText = Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(mxCurrInv["SE"]) * 100) ^ moneyElement).ToString();
                }
                mxInfo.AppendChild(mxInfoSE);

                XmlElement mxInfoSL;
                if (isFPQD)
                {
                    mxInfoSL = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_SL");

                }
                else
                {
                    mxInfoSL = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_SL");
                }
                // Null SL, DJ, GGXH and JLDW give empty elements rather than 0, unlike the wares_
                // properties GetDetails fills.
                if (mxCurrInv["SL"] == DBNull.Value)
                {
                    mxInfoSL.InnerText = string.Empty;
                }
                else
                {
                    mxInfoSL.InnerText = Convert.ToDouble(mxCurrInv["SL"]).ToString();
                }
                mxInfo.AppendChild(mxInfoSL);

                XmlElement mxInfoDJ;
                if (isFPQD)
                {
                    mxInfoDJ = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_DJ");

                }
                else
                {
                    mxInfoDJ = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_DJ");
                }
                if (mxCurrInv["DJ"] == DBNull.Value)
                {
                    mxInfoDJ.InnerText = string.Empty;
                }
                else
                {
                    mxInfoDJ.InnerText = Convert.ToDouble(mxCurrInv["DJ"]).ToString();
                }
                mxInfo.AppendChild(mxInfoDJ);

                XmlElement mxInfoGGXH;
                if (isFPQD)
                {
                    mxInfoGGXH = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_GGXH");

                }
                else
                {
                    mxInfoGGXH = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_GGXH");
                }
                if (mxCurrInv["GGXH"] == DBNull.Value)
                {
                    mxInfoGGXH.InnerText = string.Empty;
                }
                else
                {
                    mxInfoGGXH.InnerText = mxCurrInv["GGXH"].ToString();
                }
                mxInfo.AppendChild(mxInfoGGXH);

                XmlElement mxInfoSPSM;
                if (isFPQD)
                {
                    mxInfoSPSM = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_SPSM");

                }
                else
                {
                    mxInfoSPSM = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_SPSM");
                }
                mxInfoSPSM.InnerText = mxCurrInv["SPSM"].ToString();
                mxInfo.AppendChild(mxInfoSPSM);

                XmlElement mxInfoHSJBZ;
                if (isFPQD)
                {
                    mxInfoHSJBZ = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_HSJBZ");

                }
                else
                {
                    mxInfoHSJBZ = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_HSJBZ");
                }
                mxInfoHSJBZ.InnerText = Convert.ToInt16(mxCurrInv["HSJBZ"]).ToString();
                mxInfo.AppendChild(mxInfoHSJBZ);

                XmlElement mxInfoJLDW;
                if (isFPQD)
                {
                    mxInfoJLDW = doc.CreateElement("SB_FWSKKP_FPXX_SPQD_QDXX_JLDW");

                }
                else
                {
                    mxInfoJLDW = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_JLDW");
                }
                if (mxCurrInv["JLDW"] == DBNull.Value)
                {
                    mxInfoJLDW.InnerText = string.Empty;
                }
                else
                {
                    mxInfoJLDW.InnerText = mxCurrInv["JLDW"].ToString();
                }
                mxInfo.AppendChild(mxInfoJLDW);
            }
        }

        /// <summary>
        /// Writes each freight line as SPMX_MXXX with its name in FYXMMC and its JE encoded under
        /// A6.
        /// </summary>
        private void CreateHYMXXML(XmlDocument doc, XmlElement mxRoot, DataTable mxInfo)
        {
            for (int i = 0; i < mxInfo.Rows.Count; ++i)
            {
                DataRow mxCurr = mxInfo.Rows[i];

                XmlElement mxInfoHyms = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX");
                mxRoot.AppendChild(mxInfoHyms);

                XmlElement mxInfoSPMC = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_FYXMMC");
                mxInfoSPMC.InnerText = mxCurr["SPMC"].ToString();
                mxInfoHyms.AppendChild(mxInfoSPMC);

                XmlElement mxInfoJE = doc.CreateElement("SB_FWSKKP_FPXX_SPMX_MXXX_JE");
                if (version.Equals("SBZJJKTY"))
                {
                    mxInfoJE.InnerText = Convert.ToDouble(mxCurr["JE"]).ToString();
                }
                else
                {
                    mxInfoJE.InnerText = Convert.ToDouble(Convert.ToInt64(Convert.ToDouble(mxCurr["JE"]) * 100) ^ moneyElement).ToString();
                }
                mxInfoHyms.AppendChild(mxInfoJE);
            }
        }
        //base64转码
        private string base64coder(string str)
        {
            // Returns the Base64 of the GBK bytes of str, or an empty string for an empty str; a
            // two-character ASCII code ab gives YWI=.
            string base64Check = string.Empty;
            byte[] temp = System.Text.Encoding.GetEncoding("GBK").GetBytes(str);
            if (null != temp && temp.Length > 0)
            {
                base64Check = Convert.ToBase64String(temp);
            }
            return base64Check;
        }

        //des加密
        private string Encode(string data)
        {
            // DES with the fixed key and IV in the provider's default mode and padding. The text
            // goes through a StreamWriter, so it is encoded as UTF-8, and only the first Length
            // bytes of the stream buffer are Base64-encoded, because GetBuffer may return a larger
            // array.
            try
            {
                string sDESKey = "<des-key>";
                string KeyWord = "<des-iv>";
                byte[] key = System.Text.Encoding.ASCII.GetBytes(sDESKey);
                byte[] keyWord = System.Text.Encoding.ASCII.GetBytes(KeyWord);
                System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
                int keySize = DES.KeySize;
                MemoryStream mStream = new MemoryStream();
                System.Security.Cryptography.CryptoStream cStream = new
                System.Security.Cryptography.CryptoStream(mStream,
                DES.CreateEncryptor(key, keyWord),
                System.Security.Cryptography.CryptoStreamMode.Write);
                StreamWriter sWriter = new StreamWriter(cStream);
                sWriter.Write(data);
                // FlushFinalBlock writes the padded last block; it must follow the writer's flush,
                // or text still buffered in the writer would be left out.
                sWriter.Flush();
                cStream.FlushFinalBlock();
                sWriter.Flush();
                return Convert.ToBase64String(mStream.GetBuffer(), 0, Convert.ToInt32(mStream.Length));
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 解密接口加密异常：", e);
                return string.Empty;
            }
        }
        //des解密校验
        private string TimeCheck(string data)
        {
            // Reverses Encode: the Base64 text is decoded, decrypted with the same key and IV and
            // read as text. Invalid Base64, a wrong key or bad padding throws and gives an empty
            // string, which Decrypt reports as 3001.
            try
            {
                string sDESKey = "<des-key>";
                string KeyWord = "<des-iv>";
                byte[] key = System.Text.Encoding.ASCII.GetBytes(sDESKey);
                byte[] KeyWord1 = System.Text.Encoding.ASCII.GetBytes(KeyWord);
                byte[] Buffer = Convert.FromBase64String(data);

                System.Security.Cryptography.DESCryptoServiceProvider DES = new
                System.Security.Cryptography.DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream(Buffer);
                System.Security.Cryptography.CryptoStream cStream = new
                System.Security.Cryptography.CryptoStream(mStream,
                DES.CreateDecryptor(key, KeyWord1),
                System.Security.Cryptography.CryptoStreamMode.Read);
                StreamReader sReader = new StreamReader(cStream);
                return sReader.ReadToEnd();
            }
            catch (Exception e)
            {
                loger.Error("[申报组件接口-发票] 解密接口校验异常：", e);
                return string.Empty;
            }

        }
        //解密函数
        public void Decrypt(string InvType, int InvNo, string HexString, string Check)
        {
            // Decrypts one invoice's hex data through the card, guarded by a time token: Check
            // must decrypt to six digits within five seconds of the card clock. Results go to
            // DecryptedString and retCode: 1100 not connected, 3001 token unreadable, 3002 token
            // too far off, 3003 bad hex, a null card result or any exception.
            try
            {
                if (!activeFlag)
                {
                    retCode = 1100;
                    return;
                }
                // hh is the 12-hour hour, 01 to 12, so the comparison below works modulo twelve
                // hours.
                string sysTime = taxCard.GetCardClock().ToString("hhmmss");
                string inTime = TimeCheck(Check);
                if (6 != inTime.Length)
                {
                    decryptedString = string.Empty;
                    retCode = 3001;
                    return;
                }
                // Both strings are read as hhmmss numbers, so 093015 becomes 93015, which the
                // divisions below split into 9 h, 30 min and 15 s.
                int sysValue = Convert.ToInt32(sysTime);
                int inValue = Convert.ToInt32(inTime);
                // Both times become seconds, and the difference is folded into 0 to 43199 and then
                // into -21599 to 21600, so hour 12 counts as 0. Example: card 010001 is 3601 s,
                // token 125959 is 46799 s; 3601 - 46799 = -43198 folds to 2, which passes.
                int TimeInterval = (sysValue / 10000 * 3600 + sysValue / 100 % 100 * 60 + sysValue % 100)
                    - (inValue / 10000 * 3600 + inValue / 100 % 100 * 60 + inValue % 100);
                TimeInterval = ((TimeInterval % 43200) + 43200) % 43200;
                if (TimeInterval > 21600)
                {
                    TimeInterval -= 43200;
                }
                // Up to five seconds either way is accepted; 6 or more ends with 3002 and an empty
                // result.
                if ((TimeInterval > 5) || (TimeInterval < -5))
                {
                    //提示 校验已过期
                    decryptedString = string.Empty;
                    retCode = 3002;
                    return;
                }

                // The hex string must have an even length so that it splits into whole bytes. A
                // non-hex pair throws from byte.Parse, which is reported as 3003 too.
                if (HexString.Length % 2 == 1)
                {
                    decryptedString = string.Empty;
                    retCode = 3003;
                    return;
                }

                // Two hex digits make one byte, so 0A1B becomes {0x0A, 0x1B}; an empty string
                // gives an empty array, which is still sent to the card.
                byte[] returnbyte = new byte[HexString.Length / 2];
                for (int i = 0; i < returnbyte.Length; i++)
                {
                    returnbyte[i] = byte.Parse(HexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);

                }

                // The card call takes a list of byte blocks and returns a list of strings; one
                // block is sent and only the first result is kept.
                List<byte[]> buffer = new List<byte[]>();
                List<string> ret = new List<string>();
                buffer.Add(returnbyte);

                //二進制數據解密
                ret = taxCard.XXFPDecrypt(InvType, InvNo, buffer);//type ,invno,list

                // A null result from the card is reported as 3003. An empty list gives an empty
                // string.
                if (null != ret)
                {
                    retCode = 1;
                    if (0 < ret.Count)
                    {
                        decryptedString = ret[0];
                    }
                    else
                    {
                        decryptedString = string.Empty;
                    }
                }
                else
                {
                    decryptedString = string.Empty;
                    retCode = 3003;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a token that isn't numeric or a failed card call, ends
                // with 3003 and an empty string.
                loger.Error("[申报组件接口-发票] 解密接口异常：", e);
                decryptedString = string.Empty;
                retCode = 3003;
            }
        }
    }
}
