// Stand-in for the tax card (a device) and its library FTaxBase. The machine has one card; its
// content is read from TaxCard.xml in the current folder when the card opens, and the card
// answers only while it is open. Its clocks are the machine clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Aisino.FTaxBase
{
    public enum CTaxCardType
    {
        Aisino = 7
    }

    public static class TaxCardFactory
    {
        private static readonly TaxCard card = new TaxCard();

        public static CTaxCardType CardType { get; set; }

        public static TaxCard CreateTaxCard()
        {
            return card;
        }
    }

    public class TaxCard
    {
        private TaxCardData data;

        public int RetCode { get; private set; }
        public string ErrCode { get; private set; } = string.Empty;
        public bool IsTaxOpen { get { return data != null; } }

        public bool TaxCardOpen(string certPassword)
        {
            if (!File.Exists("TaxCard.xml"))
            {
                return Fail("NO_CARD: TaxCard.xml not found");
            }
            TaxCardData read;
            using (FileStream file = File.OpenRead("TaxCard.xml"))
            {
                read = (TaxCardData)new XmlSerializer(typeof(TaxCardData)).Deserialize(file);
            }
            if (read.CertPassword != certPassword)
            {
                return Fail("CA_PASSWORD: wrong certificate password");
            }
            read.StateInfo.TaxCode = read.TaxCode;
            read.StateInfo.MachineNumber = read.Machine;
            data = read;
            RetCode = 0;
            ErrCode = "0000";
            return true;
        }

        private bool Fail(string errCode)
        {
            data = null;
            RetCode = -1;
            ErrCode = errCode;
            return false;
        }

        public void TaxCardClose()
        {
            data = null;
            RetCode = 0;
        }

        private TaxCardData Data
        {
            get
            {
                if (data == null)
                {
                    throw new InvalidOperationException("The tax card is not open.");
                }
                return data;
            }
        }

        public string TaxCode { get { return Data.TaxCode; } }
        public int Machine { get { return Data.Machine; } }
        public InvSQInfo SQInfo { get { return Data.SQInfo; } }
        public TaxStateInfo StateInfo { get { return Data.StateInfo; } }
        public DateTime LastRepDate { get { return Data.LastRepDate; } }
        public DateTime RepDate { get { return Data.RepDate; } }

        public DateTime GetCardClock()
        {
            _ = Data;
            return DateTime.Now;
        }

        public DateTime TaxClock { get { return GetCardClock(); } }
        public int SysYear { get { return GetCardClock().Year; } }
        public int SysMonth { get { return GetCardClock().Month; } }

        /// <summary>A kind is enabled on the card when the card holds an authorisation for it.</summary>
        public QYLXInfo QYLX
        {
            get
            {
                List<InvoiceType> kinds = Data.SQInfo.PZSQType.Select(sq => sq.invType).ToList();
                return new QYLXInfo
                {
                    ISZYFP = kinds.Contains(InvoiceType.Special),
                    ISPTFP = kinds.Contains(InvoiceType.Common),
                    ISHY = kinds.Contains(InvoiceType.transportation),
                    ISJDC = kinds.Contains(InvoiceType.vehicle),
                    ISPTFPDZ = kinds.Contains(InvoiceType.Electronic)
                };
            }
        }

        public List<InvVolumeApp> GetInvStock()
        {
            return Data.InvStock;
        }

        public string GetInvControlNum()
        {
            string number = Data.InvControlNum ?? string.Empty;
            RetCode = number.Length == 0 ? -1 : 0;
            return number;
        }

        public string GetInvControlBSNum()
        {
            return Data.InvControlBSNum ?? string.Empty;
        }

        /// <summary>The report dates of one kind: last report, the one before it, next report.</summary>
        public List<string> GetCSDate(int invType)
        {
            InvTypeInfo info = Data.StateInfo.InvTypeInfo.LastOrDefault(i => i.InvType == invType);
            return info == null ? new List<string>() : new List<string> { info.LastRepDate, info.LockedDate, info.NextRepDate };
        }

        public OfflineInvAmount GetOfflineInvAmout(InvoiceType invType)
        {
            return Data.OfflineAmounts.FirstOrDefault(a => a.InvType == invType) ?? new OfflineInvAmount { InvType = invType };
        }

        public List<InvoiceAmountType> GetInvMonthAmount()
        {
            return Data.MonthAmounts;
        }

        /// <summary>The stand-in holds no keys: each buffer comes back as GBK text.</summary>
        public List<string> XXFPDecrypt(string invType, int invNo, List<byte[]> buffers)
        {
            _ = Data;
            Encoding gbk = Encoding.GetEncoding("GBK");
            return buffers.Select(b => gbk.GetString(b)).ToList();
        }
    }
}
