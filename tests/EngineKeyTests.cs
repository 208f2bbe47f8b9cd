using System;
using IxtaLia;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The engine's keys: every entity, zone and item is stored under one.
    /// </summary>
    public class EngineKeyTests
    {
        [Fact]
        public void GeneratorHandsOutDistinctKeysInOrder()
        {
            DSKeyGenerator oGenerator = new DSKeyGenerator(7);
            DSKey oFirst = oGenerator.GetNewKey();
            DSKey oSecond = oGenerator.GetNewKey();

            Assert.NotEqual(oFirst, oSecond);
            Assert.Equal(-1, oFirst.CompareTo(oSecond));
            Assert.Equal("7,1", oSecond.ToString());
            Assert.Throws<Exception>(() => new DSKeyGenerator(-1));
        }
    }
}
