using System;
using System.IO;
using Aisino.FTaxBase;
using SBAXCommon;
using Xunit;

public class ConnectKPTests : InstallTree
{
    /// <summary>Both classes run the same steps: version tag, database, card, licence check.</summary>
    [Theory]
    [InlineData(1009)]
    [InlineData(1010)]
    [InlineData(1004)]
    [InlineData(1001)]
    [InlineData(1003)]
    [InlineData(1008)]
    [InlineData(1006)]
    [InlineData(1011)]
    public void ConnectKP_stops_with_the_code_of_the_first_failing_step(short code)
    {
        WriteCard();
        string password = Password;
        string startFile = BinFile("Aisino.Framework.Startup.exe");
        // Each case breaks one step; 1006 breaks nothing, since edition SBZJJKTY is refused by the
        // licence check.
        switch (code)
        {
            case 1009: File.Delete(BinFile("SBVersion.dat")); break;
            case 1010: UseEdition("SBZJJKXX"); break;
            case 1004: File.Delete(BinFile("cc3268.dll")); break;
            // Moved, not deleted, and put back in finally: every test's setup runs this start
            // file.
            case 1001: File.Move(startFile, startFile + ".away"); break;
            case 1003: File.Delete(BinFile("TaxCard.xml")); break;
            case 1008: password = "87654321"; break;
            case 1011: UseEdition("SBZJJKA6"); break;
        }
        try
        {
            SBInvoice invoice = new SBInvoice();
            invoice.ConnectKP(password);
            TRepSegment segment = new TRepSegment();
            segment.ConnectKP(password);
            Assert.Equal(code, invoice.RetCode);
            Assert.Equal(code, segment.RetCode);
            // A failed connect leaves no tax code read and the card closed.
            Assert.Null(invoice.TaxCode);
            Assert.False(TaxCardFactory.CreateTaxCard().IsTaxOpen);
        }
        finally
        {
            if (code == 1001)
            {
                File.Move(startFile + ".away", startFile);
            }
        }
    }

    [Fact]
    public void An_empty_password_takes_the_password_file()
    {
        WriteCard();
        File.WriteAllText(BinFile("SBZJCertPW.dat"), Password);
        SBInvoice invoice = new SBInvoice();
        invoice.ConnectKP(string.Empty);
        // 1006 means the password file's password opened the card; without the file an empty
        // password gives 1008.
        Assert.Equal(1006, invoice.RetCode);

        File.Delete(BinFile("SBZJCertPW.dat"));
        invoice = new SBInvoice();
        invoice.ConnectKP(string.Empty);
        Assert.Equal(1008, invoice.RetCode);
    }
}
