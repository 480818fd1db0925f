// Stand-in for the tax card library's data types (FTaxBase), and TaxCardData: the card's content
// as TaxCard.xml holds it, read with XmlSerializer.
using System;
using System.Collections.Generic;

namespace Aisino.FTaxBase
{
    /// <summary>Invoice kinds by their codes; the second set of names stands for the same kinds.</summary>
    public enum InvoiceType
    {
        Special = 0,
        Common = 2,
        transportation = 11,
        vehicle = 12,
        Electronic = 51,
        EnumInvTypeSpecial = Special,
        EnumInvTypeCommon = Common,
        EnumInvTypeRessTransport = transportation,
        EnumInvTypeVehicle = vehicle,
        EnumInvTypeEleCommon = Electronic
    }

    public class TaxCardData
    {
        public string TaxCode;
        public int Machine;
        public string CertPassword;
        public string InvControlNum;
        public string InvControlBSNum;
        public DateTime LastRepDate;
        public DateTime RepDate;
        public InvSQInfo SQInfo = new InvSQInfo();
        public TaxStateInfo StateInfo = new TaxStateInfo();
        public List<InvVolumeApp> InvStock = new List<InvVolumeApp>();
        public List<OfflineInvAmount> OfflineAmounts = new List<OfflineInvAmount>();
        public List<InvoiceAmountType> MonthAmounts = new List<InvoiceAmountType>();
    }

    /// <summary>One volume of blank invoices bought onto the card.</summary>
    public class InvVolumeApp
    {
        public byte InvType;
        public string TypeCode;
        public long HeadCode;
        public DateTime BuyDate;
        public int BuyNumber;
        public int Number;
    }

    /// <summary>The card's authorisations.</summary>
    public class InvSQInfo
    {
        public List<PZSQType> PZSQType = new List<PZSQType>();
        public string DHYBZ = string.Empty;
        public string LXSSQ;
        public string LXKPTIME;
    }

    /// <summary>The authorisation of one invoice kind, with its limits.</summary>
    public class PZSQType
    {
        public InvoiceType invType;
        public double InvAmountLimit;
        public double OffLineAmoutLimit;
        public double MonthAmountLimit;
        public double ReturnAmountLimit;
    }

    public class TaxStateInfo
    {
        public string TaxCode;
        public int MachineNumber;
        public int IsMainMachine;
        public int ICCardNo;
        public int IsInvEmpty;
        public int MajorVersion;
        public int MinorVersion;
        public string DriverVersion;
        public int CompanyType;
        public int ICAuthInfo;
        public int TBCapacity;
        public double InvLimit;
        public int IsRepReached;
        public int IsLockReached;
        public int ICRepInfo;
        public int ICRepDone;
        public int ICBuyInv;
        public int ICRetInv;
        public List<InvTypeInfo> InvTypeInfo = new List<InvTypeInfo>();
    }

    /// <summary>The state of one invoice kind on the card.</summary>
    public class InvTypeInfo
    {
        public int InvType;
        public int JSPRetInv;
        public int JSPBuyInv;
        public int JSPRepDone;
        public int JSPRepInfo;
        public int IsRepTime;
        public int IsLockTime;
        public string LockedDate;
        public string LastRepDate;
        public string NextRepDate;
    }

    public class QYLXInfo
    {
        public bool ISZYFP;
        public bool ISPTFP;
        public bool ISHY;
        public bool ISJDC;
        public bool ISPTFPDZ;
    }

    /// <summary>Offline invoicing of one kind: the amount allowed and the amount issued.</summary>
    public class OfflineInvAmount
    {
        public InvoiceType InvType;
        public double InvTotalAmount;
        public double InvAmount;
    }

    /// <summary>This month's issued and returned amounts of one kind.</summary>
    public class InvoiceAmountType
    {
        public string InvType;
        public string KPMoney;
        public string TPMoney;
    }
}
