/*
 * Exposes a COM-dispatch object that connects to the tax card and its local SQLite database, then
 * reads the card's invoice stock volumes one record at a time. ConnectKP runs a fixed chain of
 * checks: the version tag file, the invoicing program not running, the database, opening the card,
 * then either a registration-file check or a USB dongle challenge. It records the outcome in
 * RetCode. Setting Month then loads the volumes bought in that month into monthStock and sets
 * Count. MoveToPos(i), for i from 1 to Count, copies the i-th volume into the property fields the
 * caller reads. DisconnectKP closes the card and the database and resets RetCode to 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Aisino.FTaxBase;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;

using log4net;
using log4net.Config;
using Aisino.Framework.Plugin.Core;
using Aisino.Framework.Plugin.Core.Registry;
using System.Reflection;
using Aisino.Framework.Plugin.Core.Util;
using System.Data.SQLite;
using Microsoft.Win32;

using System.Windows.Forms;




namespace SBAXCommon
{
    /// <summary>
    /// With AutoDispatch and this ProgId, late-bound COM clients reach the class only through its
    /// public properties and the ConnectKP, MoveToPos and DisconnectKP methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId("SBAXCommon.TRepSegment")]
    [Guid("e8c99435-57a6-42be-9961-cac37969cefe")]
    public class TRepSegment
    {
        #region 内部变量
        private TaxCard taxCard = null;

        /// <summary>
        /// Holds only the volumes whose purchase month equals Month; MoveToPos indexes into it from
        /// 1.
        /// </summary>
        private List<InvVolumeApp> monthStock = new List<InvVolumeApp>();
        /// <summary>
        /// Decoded text of SBVersion.dat; ConnectKP uses it to choose between the registration-file
        /// check and the dongle check.
        /// </summary>
        private string version = string.Empty;
        private ILog loger = null;
        private short month, invKind, machine, retCode;
        private long count, index, numbers;
        private string typeCode, startNo, segAttr;
        /// <summary>
        /// Set by OpenCard when the card object cannot be created or the startup executable is
        /// missing, so ConnectKP can report 1001 without touching taxCard, which may be null then.
        /// </summary>
        private bool ret1001 = false;

        #region 内部函数
        /// <summary>
        /// Native dongle entry points, called only from ConnectU3Dog; each returns a byte status.
        /// </summary>
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenU3DogDevice")]
        public static extern byte OpenU3DogDevice();
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReadID")]
        public static extern byte ReadID(byte[] buf);
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "U3DogTirpleDes")]
        public static extern byte U3DogTirpleDes(int i, byte[] id, int count, byte[] Buf, byte[] DestBuf);
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "StatusAuthen")]
        public static extern byte StatusAuthen(byte[] buf);
        [DllImport("U3DogDLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AuthenModule")]
        public static extern byte AuthenModule(byte[] buf);
        /// <summary>
        /// Device ID taken from bytes 32–63 of the ReadID buffer and passed to every U3DogTirpleDes
        /// call.
        /// </summary>
        byte[] ID = new byte[32];
        /// <summary>
        /// Returns true only if the device opens, its ID reads, StatusAuthen answers 0 or 0x10,
        /// AuthenModule answers 0, and the decrypted module reply holds the expected bytes at
        /// offsets 11–15.
        /// </summary>
        private bool ConnectU3Dog()
        {
            byte[] gids = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                gids[i] = 0;
            }
            byte[] ids = new byte[64];
            byte[] ids2 = new byte[64];
            byte[] senDog1 = new byte[16];
            byte[] senDog2 = new byte[16];
            byte[] decdog1 = new byte[16];
            byte[] decdog2 = new byte[16];
            byte ret = 0;
            // The sense here is the reverse of the later calls: zero from OpenU3DogDevice means
            // the device did not open.
            ret = OpenU3DogDevice();
            if (ret == 0)
            { return false; }
            ret = ReadID(ids);
            if (ret != 0)
            { return false; }//其他错误 不给开票
            memcpy(ID, 0, ids, 32, 32);
            GetRand(senDog1, 0, 16);
            GetRand(senDog2, 0, 16);
            GetRand(decdog2, 0, 16);
            // decdog1 receives senDog2 encrypted under ID; it becomes the third 16-byte block of
            // the status request.
            ret = U3DogTirpleDes(1, ID, 16, senDog2, decdog1);
            // The 64-byte status request is four 16-byte blocks: senDog1, senDog2, decdog1 and
            // decdog2. The whole buffer is then encrypted into ids2.
            memcpy(ids, 0, senDog1, 0, 16);
            memcpy(ids, 16, senDog2, 0, 16);
            memcpy(ids, 32, decdog1, 0, 16);
            memcpy(ids, 48, decdog2, 0, 16);
            ret = U3DogTirpleDes(1, ID, 64, ids, ids2);
            ret = StatusAuthen(ids2);
            // A status of 0x10 is accepted as a pass alongside 0.
            if (ret != 0 && ret != 0x10)
            { return false; }//有错误  不给开票
            // Layout of the 512-byte module request: bytes 0–8 random, 9–10 the card year mod 100
            // and the month, 11 the operator flag, 12–13 fpzl, 14–21 left zero, 22–509 random,
            // 510–511 zero. For example, SysYear 2019 and SysMonth 3 put 19 and 3 at bytes 9 and
            // 10.
            byte[] fpzl = { 0xdf, 0x03 };
            byte[] buf1 = new byte[512];
            byte[] buf2 = new byte[512];
            byte[] mytime = new byte[2];
            // Year mod 100 always falls in 0–99, so the byte conversion cannot overflow.
            mytime[0] = System.Convert.ToByte(taxCard.SysYear  % 100);
            mytime[1] = System.Convert.ToByte(taxCard.SysMonth );
            byte[] os = { 0x01 };
            GetRand(buf1, 0, 9);
            memcpy(buf1, 9, mytime, 0, 2);
            memcpy(buf1, 11, os, 0, 1);//操作员登录统一发票收购模块
            memcpy(buf1, 12, fpzl, 0, 2);
            GetRand(buf1, 22, 488);
            ret = U3DogTirpleDes(1, ID, 512, buf1, buf2);
            ret = AuthenModule(buf2);
            if (ret != 0)
            { return false; }//操作员没有打开统一发票收购模块  不给开票
            // Mode 2 runs over the reply from AuthenModule into buf1, and only five bytes of the
            // result decide the outcome.
            ret = U3DogTirpleDes(2, ID, 512, buf2, buf1);
            if (buf1[11] != 0x00 || buf1[12] != 0xac || buf1[13] != 0x59 || buf1[14] != 0x27 || buf1[15] != 0xcf)
            { return false; }
            return true;
        }
        //自定义复制函数
        private void memcpy(byte[] dest, int startd, byte[] src, int starts, int count)
        {
            // Copies count bytes from src[starts] to dest[startd]; an index past either array
            // throws IndexOutOfRangeException.
            for (int i = 0; i < count; i++)
            {
                dest[startd + i] = src[starts + i];
            }
        }
        //获取随机数方法
        private void GetRand(byte[] Buf, int start, int Num)
        {
            // Fills Buf[start] through Buf[start+Num-1] with cryptographic random bytes; a zero or
            // negative Num writes nothing.
            byte[] randBytes = new byte[Num > 0 ? Num : 0];
            using (RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider())
            {
                rand.GetBytes(randBytes);
            }
            for (int i = 0; i < randBytes.Length; i++)
            {
                Buf[i + start] = randBytes[i];
            }
        }


        #endregion
        #endregion

        #region 属性
        public short Month
        {
            get { return month; }
            set
            {
                // Values outside 1–12 are ignored: month and the loaded stock stay as they were
                // and nothing is reloaded.
                if (value <= 0 || value > 12)
                {
                    return;
                }
                month = value;

                // The reload goes through taxCard, so ConnectKP must have opened the card first;
                // otherwise the exception is caught and logged inside GetStockData and Count keeps
                // its old value.
                GetStockData();
            }
        }
        /// <summary>
        /// GetStockData sets this to the number of loaded volumes. Writing it does not change
        /// monthStock, and MoveToPos checks against monthStock.Count rather than this field.
        /// </summary>
        public long Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// Holds the last position MoveToPos accepted; writing it directly loads no record.
        /// </summary>
        public long Index
        {
            get { return index; }
            set { index = value; }
        }
        public short InvKind
        {
            get { return invKind; }
            set { invKind = value; }
        }

        public string TypeCode
        {
            get { return typeCode; }
            set { typeCode = value; }
        }

        public string StartNo
        {
            get { return startNo; }
            set { startNo = value; }
        }

        public string SegAttr
        {
            get { return segAttr; }
            set { segAttr = value; }
        }

        public short Machine
        {
            get { return machine; }
            set { machine = value; }
        }

        public long Numbers
        {
            get { return numbers; }
            set { numbers = value; }
        }
        /// <summary>
        /// Reads 1 after a fully successful ConnectKP, 0 after DisconnectKP, and a code from 1001
        /// to 1011 when a connection step fails.
        /// </summary>
        public short RetCode
        {
            get { return retCode; }
            set { retCode = value; }
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// Changes the whole process's current directory to the assembly folder; SBVersion.dat and
        /// the startup executable are later looked up relative to it.
        /// </summary>
        public TRepSegment()
        {
            try
            {
                //设置log4net的配置路径
                Environment.CurrentDirectory =
                    Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string logPath = Path.Combine(Environment.CurrentDirectory, "..\\Log\\Log.log");
                string logXml = Path.Combine(Environment.CurrentDirectory, "..\\Config\\Common\\log.cfg");
                // The log file path is written into the config file before log4net loads it, and
                // log4net keeps watching the file for changes.
                XmlManager.SetNodeAttribute(logXml, "log4net/appender/file", "value", logPath);
                log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(logXml));
                this.loger = LogUtil.GetLogger<SBInvoice>();
                this.loger.Info("[申报组件接口-领用存] 日志配置完成");

                this.taxCard = null;
                this.monthStock = new List<InvVolumeApp>();

            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 初始化异常:", ex);
            }
        }
        #endregion

        /// <summary>
        /// 建立连接
        /// </summary>
        public void ConnectKP(string CertPassword)
        {
            //获取版本信息标记
            try
            {
               
                // Every failing step sets retCode and returns, so retCode becomes 1 only when all
                // steps pass. An exception reaching the outer catch is only logged and leaves
                // retCode unchanged.
                string versionTag = Path.Combine(Environment.CurrentDirectory, "SBVersion.dat");
                if (File.Exists(versionTag))
                {
                    // The file holds Base64 of GBK text. Base64Check returns an empty string on
                    // bad input, which then fails both comparisons and yields 1010.
                    version = Base64Check(File.ReadAllText(versionTag));
                    if (!version.Equals("SBZJJKA6") && !version.Equals("SBZJJKTY"))//如果没有识别到版本信息
                    {
                        this.retCode = 1010;
                        this.loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":无法识别的版本信息");
                        return;
                    }
                }
                else
                {
                    this.retCode = 1009;
                    this.loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":版本信息缺失");
                    return;
                }
                this.loger.Info("[申报组件接口-领用存] 开始建立连接...");
                this.loger.Info("[申报组件接口-领用存] 输入证书密码：******");
                //判断开票软件是否正在运行
                this.loger.Info("[申报组件接口-领用存] 检测开票软件是否运行...");
                // Any process running the invoicing program stops the connection with 1005 before
                // the database or card is touched.
                if (CheckKPRunning())
                {
                    retCode = 1005;
                    loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":开票软件运行中");
                    return;
                }
                this.loger.Info("[申报组件接口-领用存] 开票软件运行检测完毕");
                //开始连接数据库
                try
                {
                    // A null string means the database file was not found under the registered
                    // path.
                    if (GetSQLiteConnString() == null)
                    {
                        this.retCode = 1004;
                        this.loger.Info("[申报组件接口-发票] 数据库不存在");
                        return;
                    }
                    this.loger.Info("[申报组件接口-领用存] 开始连接数据库...");
                    if (!this.OpenDB())
                    {
                        this.retCode = 1004;
                        loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":数据库打开失败");
                        return;
                    }
                    this.loger.Info("[申报组件接口-领用存] 数据库连接完成");
                }
                catch (Exception ex)
                {
                    this.retCode = 1004;
                    loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":数据库打开失败", ex);
                    return;
                }
                //开始进行开卡
                try
                {
                    this.loger.Info(("[申报组件接口-领用存] 开始进行开卡操作..."));
                    if (!this.OpenCard(CertPassword))
                    {
                        // ret1001 is tested first because taxCard can be null in that case, and
                        // the later branches read taxCard.RetCode and taxCard.ErrCode.
                        if (ret1001)
                        {
                            retCode = 1001;
                            loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":开票系统访问失败");
                            return;
                        }
                        else if (taxCard.RetCode == -1111)
                        {
                            this.retCode = 1007;
                            this.loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":以默认证书密码连接，开启失败");
                        }
                        else if (taxCard.ErrCode.StartsWith("CA_"))
                        {
                            this.retCode = 1008;
                            this.loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":证书密码有误");
                        }
                        else
                        {
                            this.retCode = 1003;
                            this.loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":金税卡开启失败");
                        }
                        return;
                    }
                    this.loger.Info("[申报组件接口-领用存] 开卡尝试终止，当前错误号：" + taxCard.ErrCode);
                }
                catch (Exception ex)
                {
                    this.retCode = 1002;
                    this.loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":金税卡访问失败", ex);
                    return;
                }
                //如果类型为通用接口
                if (version.Equals("SBZJJKTY"))
                {
                    //开始进行注册文件校验
                    loger.Info("[申报组件接口-领用存] 开始注册文件校验...");
                    if (!CheckRegist())
                    {
                        // Once the card is open, a failed version check closes the card and
                        // database first. retCode is assigned after DisconnectKP because that call
                        // resets it to 0.
                        this.DisconnectKP();
                        retCode = 1006;
                        loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":注册文件校验失败");
                        return;
                    }
                    loger.Info("[申报组件接口-领用存] 注册文件校验完成...");
                }
                //如果类型为安心
                else if (version.Equals("SBZJJKA6"))
                {
                    //加密狗校验
                    loger.Info("[申报组件接口-领用存] 开始加密狗连接");
                    if (!ConnectU3Dog())
                    {
                        this.DisconnectKP();
                        this.retCode = 1011;
                        this.loger.Info("[申报组件接口-领用存] " + retCode.ToString() + ":加密狗连接失败");
                        return;
                    }
                    loger.Info("[申报组件接口-领用存] 加密狗连接完成...");
                }
                retCode = 1;
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 建立连接异常：", ex);
            }
        }


        #region 校验注册文件（通用接口）

        /// <summary>
        /// 校验注册文件，金税卡时钟早于2018年1月1日时无需校验
        /// 注册文件校验分为JS与CT两种或靠校验
        /// 如果校验通过说明该公司开卡可正常使用通用接口
        /// </summary>
        /// <returns></returns>
        private bool CheckRegist()
        {
            //读取纳税人识别号的前两位
            //如果为13则返回true
            //否则继续校验
            try
            {
                // The checks run in order: a card clock before 2018-01-01 passes, then a tax code
                // starting "13", then either the "JS" or "CT" registration file. A tax code
                // shorter than two characters throws and ends in false.
                string nationCode = taxCard.TaxCode.Substring(0, 2);
                DateTime dt = new DateTime(2018, 1, 1);
                if (taxCard.GetCardClock() < dt)
                {
                    return true;
                }
                if (nationCode == "13")
                {
                    return true;
                }
                if (RegisterManager.CheckRegFile("JS") || RegisterManager.CheckRegFile("CT"))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 校验注册文件异常:", ex);
                return false;
            }
        }
        #endregion

        #region 检测开票软件是否正在运行
        /// <summary>
        /// 检测开票软件是否正在运行，如果正在运行则返回true
        /// </summary>
        /// <returns></returns>
        private bool CheckKPRunning()
        {
            try
            {
                // Compares process names exactly, which have no ".exe" suffix. If the process list
                // cannot be read, the method returns false and the program is treated as not
                // running.
                Process[] vProcess = Process.GetProcesses();
                string vSoftName = "Aisino.Framework.Startup";
                for (int i = 0; i < vProcess.Length; i++)
                {
                    if (vSoftName.Equals(vProcess[i].ProcessName))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 检测开票软件运行状态异常:", ex);
                return false;
            }
        }
        #endregion


        #region 已经转移的内部方法
        private bool OpenCard(string CertPassword)
        {
            // The card type must be set before the factory creates the instance.
            TaxCardFactory.CardType =Aisino.FTaxBase.CTaxCardType.Aisino;
            ret1001 = false;

            // Resets the current directory again because the existence check on the startup
            // executable depends on it.
            Environment.CurrentDirectory =
                 Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string vKpPath = Path.Combine(Environment.CurrentDirectory, "Aisino.Framework.Startup.exe");
            try
            {
                this.taxCard = TaxCardFactory.CreateTaxCard();
                // A null card and a missing startup executable are both reported the same way, as
                // 1001 in ConnectKP.
                if (this.taxCard == null || !File.Exists(vKpPath))
                {
                    ret1001 = true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.loger.Info("[申报组件接口-领用存-开卡] ", ex);
                ret1001 = true;
                return false;
            }
            // The open result is returned as is, and RetCode and ErrCode are logged here so
            // ConnectKP can classify the failure.
            bool ret = this.taxCard.TaxCardOpen(CertPassword);

            loger.Info("[申报组件接口-领用存-开卡] 返回码：" + taxCard.RetCode);
            loger.Info("[申报组件接口-领用存-开卡] 错误码：" + taxCard.ErrCode);

            return ret;
        }

        /// <summary>
        /// 打开数据库，如果数据库打开失败，返回false
        /// </summary>
        /// <returns></returns>
        private bool OpenDB()
        {
            try
            {
                // SQLiteHelper keeps the connection itself; CloseCard releases it through
                // SQLiteHelper.CloseConn. Any exception here becomes false and then 1004.
                SQLiteHelper.ConnValue(this.GetSQLiteConnString());
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存-打开数据库] 打开数据库异常：", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 根据配置参数获得数据库连接字符串
        /// </summary>
        /// <returns></returns>        
        private string GetSQLiteConnString()
        {
            try
            {
                // When GetDBPath returns an empty string, this becomes a path rooted at the
                // current drive.
                string dbPath = this.GetDBPath() + "\\Bin\\cc3268.dll";

                if (!File.Exists(dbPath))
                {
                    return null;
                }
                string str = string.Format("Data Source={0};Pooling=true;Password=YOUR_DB_PASSWORD;", dbPath);
                return str;
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存-配置数据库连接参数] 连接参数配置异常：", ex);
                // On an exception this returns an empty string, not null.
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取金税盘当前数据库的路径
        /// </summary>
        /// <returns></returns>
        private string GetDBPath()
        {
            // Reads the "Path" value of the App Paths entry for fwkp.exe under HKLM. A missing key
            // leaves the result empty, and a missing value throws on ToString, which is swallowed,
            // so the result is also empty.
            string path = "";
            try
            {
                using RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                using RegistryKey key = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe");
                if (key != null)
                {
                    path = key.GetValue("Path").ToString();
                }
            }
            catch { }
            return path;
        }
        #endregion 

        #region 关闭连接
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void DisconnectKP()
        {
            this.loger.Info("[申报组件接口-领用存] 开始断开连接...");
            // Safe to call before any connection because CloseCard handles a null taxCard; retCode
            // is reset to 0 in every case.
            this.CloseCard();
            this.loger.Info("[申报组件接口-领用存] 错误号：" + (taxCard != null ? taxCard.ErrCode : string.Empty));
            this.loger.Info("[申报组件接口-领用存] 已断开连接");
            retCode = 0;
        }

        #region 已经转移的方法
        private void CloseCard()
        {
            try
            {
                this.loger.Info("[申报组件接口-领用存] 开始判断开卡状态...");
                if (taxCard != null)
                {
                    // The card is closed only if it reports itself open, but the database
                    // connection is closed either way.
                    if (taxCard.IsTaxOpen)
                    {
                        this.loger.Info("[申报组件接口-领用存] 开始断开连接...");
                        taxCard.TaxCardClose();
                        this.loger.Info("[申报组件接口-领用存] 断开连接，返回值：" + taxCard.ErrCode);
                    }
                }
                SQLiteHelper.CloseConn();
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 关卡异常",ex);
            }
        }


        #endregion 
        #endregion

        #region 读取库存数据
        /// <summary>
        /// Fetches the full stock from the card on every Month change and clears the list before
        /// filtering, so repeated settings do not accumulate. The filter compares only
        /// BuyDate.Month, so a volume bought in March of any year matches Month 3.
        /// </summary>
        private void GetStockData()
        {
            try
            {
                List<InvVolumeApp> monthInvAtt = taxCard.GetInvStock();

                monthStock.Clear();
                foreach (InvVolumeApp invVolume in monthInvAtt)
                {
                    if (invVolume.BuyDate.Month == month)
                    {
                        this.monthStock.Add(invVolume);
                    }
                }
                count = this.monthStock.Count;
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 获取库存发票信息异常",ex);
            }
        }
        #endregion

        #region 发票卷属性判断
        /// <summary>
        /// Compares the purchase year and month with the card clock: earlier gives "E", the same
        /// month gives "B", later gives "O", and an exception also gives "O". For example, a
        /// purchase in 2019-05 with the clock in 2019-06 gives "E".
        /// </summary>
        private string GetInvAttribute(InvVolumeApp invVolume)
        {
            try
            {
                int buyYear, cardYear, buyMonth, cardMonth;
                buyYear = invVolume.BuyDate.Year;
                cardYear = taxCard.GetCardClock().Year;
                buyMonth = invVolume.BuyDate.Month;
                cardMonth = taxCard.GetCardClock().Month;
                if (buyYear < cardYear)
                {
                    return "E";
                }
                else if (buyYear == cardYear)
                {
                    if (buyMonth < cardMonth)
                    {
                        return "E";
                    }
                    else if (buyMonth == cardMonth)
                    {
                        return "B";
                    }
                    else
                    {
                        return "O";
                    }
                }
                else
                {
                    return "O";
                }
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 发票卷属性设置异常",ex);
                return "O";
            }
        }
        #endregion

        #region 移动到指定库存记录
        public void MoveToPos(long index)
        {
            try
            {
                // Positions are 1-based. Out-of-range values are ignored and leave every field as
                // the previous call set it.
                if (index <= 0 || index > monthStock.Count)
                {
                    return;
                }
                this.index = index;
                InvVolumeApp invVolume = monthStock[(int)(index - 1)];
                invKind = invVolume.InvType;
                typeCode = invVolume.TypeCode;
                // The head code is padded to eight digits, so 1234 becomes "00001234"; longer
                // values are left unchanged.
                startNo = invVolume.HeadCode.ToString().PadLeft(8, '0');
                // SegAttr is "purchase date;amount limit;bought count", for example
                // "2019-03-05;10000;25". The limit comes from mapping InvType to a name and then
                // looking that name up in the card's authorisation info; it is 0 when nothing
                // matches.
                segAttr = invVolume.BuyDate.ToString("yyyy-MM-dd") + ";" +
                          GetUpLimit(taxCard.SQInfo, GetInvType(invVolume.InvType)).ToString() + ";" +
                          invVolume.BuyNumber.ToString();
                machine = (short)taxCard.Machine;
                numbers = invVolume.Number;
            }
            catch (Exception ex)
            {
                this.loger.Error("[申报组件接口-领用存] 读取发票卷记录异常",ex);
            }
        }


        #endregion

        #region 内部方法
        /// <summary>
        /// 校验base64String,如果失败则返回空，否则返回解密后的字符串
        /// </summary>
        /// <returns></returns>
        private string Base64Check(string Check)
        {
            try
            {
                // Input that is not Base64 throws a FormatException and returns an empty string;
                // empty input decodes to no bytes and also returns an empty string.
                byte[] tagByte = System.Convert.FromBase64String(Check);
                if (tagByte != null && tagByte.Length > 0)
                {
                    return Encoding.GetEncoding("GBK").GetString(tagByte);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                loger.Error("[申报组件接口-发票] 校验异常：", ex);
                return string.Empty;
            }
        }
        #endregion

        #region 发票类型汉字
        private string GetInvType(byte typeCode)
        {
            string invTypeStr = string.Empty;
            // The names returned here are the exact strings GetUpLimit compares against, so the
            // two methods must be changed together.
            switch (typeCode)
            {
                case 0: invTypeStr = "增值税专用发票"; break;
                case 2: invTypeStr = "增值税普通发票"; break;
                case 11: invTypeStr = "货物运输业增值税专用发票"; break;
                case 12: invTypeStr = "机动车销售统一发票"; break;
                case 51: invTypeStr = "增值税普通发票（电子）"; break;
                default: invTypeStr = "未知类型发票"; break;
            }
            return invTypeStr;
        }
        #endregion

        #region
        /// <summary>
        /// Scans the authorisation entries and returns the limit of the first entry whose type
        /// pairs with the given name. It returns 0.0 when no entry matches, which includes the
        /// unknown-type name.
        /// </summary>
        private double GetUpLimit(InvSQInfo invUpLimit, string strFpzl)
        {
            double ret = 0.0;
            // 获取发票开具最高限额
            foreach (PZSQType sqType in invUpLimit.PZSQType)
            {
                if (sqType.invType.Equals(InvoiceType.EnumInvTypeSpecial) && (strFpzl.Equals("增值税专用发票")))
                {
                    ret = sqType.InvAmountLimit;
                    break;
                }
                else if (sqType.invType.Equals(InvoiceType.EnumInvTypeCommon) && (strFpzl.Equals("增值税普通发票")))
                {
                    ret = sqType.InvAmountLimit;
                    break;
                }
                else if (sqType.invType.Equals(InvoiceType.EnumInvTypeVehicle) && (strFpzl.Equals("机动车销售统一发票")))
                {
                    ret = sqType.InvAmountLimit;
                    break;
                }
                else if (sqType.invType.Equals(InvoiceType.EnumInvTypeRessTransport) && (strFpzl.Equals("货物运输业增值税专用发票")))
                {
                    ret = sqType.InvAmountLimit;
                    break;
                }
                else if (sqType.invType.Equals(InvoiceType.EnumInvTypeEleCommon) && (strFpzl.Equals("增值税普通发票（电子）")))
                {
                    ret = sqType.InvAmountLimit;
                    break;
                }
            }
            return ret;
        }
        #endregion
    }
}
