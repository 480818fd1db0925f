/*
 * Tests take a segment from ConnectedSegment. Setting Month should filter the purchased volumes to
 * that month and update Count. MoveToPos should load the fields of the volume at a one-based
 * position within that filter, and DisconnectKP should close the card.
 */
using Aisino.FTaxBase;
using SBAXCommon;
using Xunit;

public class TRepSegmentTests : InstallTree
{
    [Fact]
    public void Month_counts_the_volumes_bought_in_that_month_of_any_year()
    {
        TRepSegment segment = ConnectedSegment();
        segment.Month = 12;
        Assert.Equal(2, segment.Count);
        segment.Month = 11;
        Assert.Equal(1, segment.Count);
        // 13 is not a valid month, so Month must keep the earlier value 11 and Count its single
        // volume.
        segment.Month = 13;
        Assert.Equal(11, segment.Month);
        Assert.Equal(1, segment.Count);
    }

    [Fact]
    public void MoveToPos_reads_a_volume_with_the_limit_of_its_kind()
    {
        TRepSegment segment = ConnectedSegment();
        segment.Month = 12;
        segment.MoveToPos(1);
        // Both sides are wrapped in object arrays so that all six fields are compared in one
        // assertion.
        Assert.Equal(new object[] { (short)0, TypeCode, "00001201", "2026-12-02;100000;25", (short)2, 20L },
            new object[] { segment.InvKind, segment.TypeCode, segment.StartNo, segment.SegAttr, segment.Machine, segment.Numbers });
        segment.MoveToPos(2);
        Assert.Equal(new object[] { (short)2, "00005001", "2025-12-20;10000;50" }, new object[] { segment.InvKind, segment.StartNo, segment.SegAttr });
    }

    [Fact]
    public void MoveToPos_out_of_range_changes_nothing()
    {
        TRepSegment segment = ConnectedSegment();
        segment.Month = 12;
        segment.MoveToPos(2);
        // Month 12 has two volumes, so positions 3 and 0 are outside the range and must leave
        // Index at 2.
        segment.MoveToPos(3);
        segment.MoveToPos(0);
        Assert.Equal(new object[] { 2L, "00005001" }, new object[] { segment.Index, segment.StartNo });
    }

    [Fact]
    public void DisconnectKP_closes_the_card()
    {
        TRepSegment segment = ConnectedSegment();
        segment.DisconnectKP();
        Assert.Equal(0, segment.RetCode);
        // The card from the factory must no longer report itself open after DisconnectKP.
        Assert.False(TaxCardFactory.CreateTaxCard().IsTaxOpen);
    }
}
