using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using Xunit;

namespace GarleDor.Tests
{
    public class PropertyTests
    {
        [Fact]
        public void LimitedPropertyRefusesAValueOutsideItsRangeAndKeepsTheOldOne()
        {
            var p = new BasicLimitedProperty<ushort>(7, 10, 20);
            p.Value = (ushort)15;

            Assert.Throws<Exception>(() => p.Value = (ushort)21);
            Assert.Equal((ushort)15, p.Value);
            p.Value = (ushort)20;
            Assert.Equal((ushort)20, p.StorageValue);
        }
    }
}
