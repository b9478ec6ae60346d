/*
 * Checks that IsNullOrEmpty treats a null list like an empty one and that ToDateTime parses
 * date-time text.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class ExtensionsTests
{
    [Fact]
    public void EmptyOrNullListsAreEmptyAndTextBecomesADate()
    {
        Assert.True(((List<int>)null).IsNullOrEmpty());
        Assert.True(new List<int>().IsNullOrEmpty());
        Assert.False(new List<int> { 1 }.IsNullOrEmpty());
        // Empty text gives DateTime.MinValue.
        Assert.Equal(DateTime.MinValue, "".ToDateTime());
        Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), "2020-01-02 03:04:05".ToDateTime());
    }
}
