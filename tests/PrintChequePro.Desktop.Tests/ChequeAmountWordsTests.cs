/*
 * Tests the helpers that turn an entered amount into cheque words and reformat it; commas may sit
 * in any grouping, and text that is not an amount gives empty words.
 */
using PrintChequePro.Desktop.ViewModels;

namespace PrintChequePro.Desktop.Tests;

public sealed class ChequeAmountWordsTests
{
    [Fact]
    public void FromAmount_ReadsRupeesAndCents()
    {
        // 1,25,000.50 is read as 125000.50, because grouping commas are dropped wherever they
        // fall.
        Assert.Equal(
            "Rupees One Hundred Twenty Five Thousand and Cents Fifty Only",
            ChequeAmountWords.FromAmount("1,25,000.50"));
    }

    [Fact]
    public void FromAmount_LeavesOutCentsThatAreZero()
    {
        Assert.Equal("Rupees Two Million Five Hundred Thousand Thirteen Only", ChequeAmountWords.FromAmount("2,500,013.00"));
        Assert.Equal("Rupees One Hundred Only", ChequeAmountWords.FromAmount("100.00"));
    }

    [Theory]
    [InlineData("one hundred")]
    [InlineData("-100")]
    [InlineData("100.505")]
    [InlineData("1,000,000,000,000")]
    public void FromAmount_GivesNoWordsForTextThatIsNotAnAmount(string amount)
    {
        // Refused inputs: words, a minus sign, a third decimal place, and an amount too large to
        // read.
        Assert.Equal("", ChequeAmountWords.FromAmount(amount));
    }

    [Fact]
    public void FormatAmount_GroupsInThousandsWithTwoDecimals()
    {
        Assert.Equal("125,000.50", ChequeAmountWords.FormatAmount("1,25,000.50"));
        Assert.Equal("100.00", ChequeAmountWords.FormatAmount("100"));
        Assert.Equal("one hundred", ChequeAmountWords.FormatAmount(" one hundred "));
    }
}
