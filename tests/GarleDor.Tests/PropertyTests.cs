/*
 * Checks the property types on their own: flag key lookup, range limits, raw-to-value scaling, and
 * packing linked properties into the bits of a status word.
 */
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Collections.Generic;
using Xunit;

namespace GarleDor.Tests
{
    public class PropertyTests
    {
        private static FlagProperty<byte> OffOn()
        {
            return new FlagProperty<byte>(new List<FlagOption> { new FlagOption<byte>("Off", 0), new FlagOption<byte>("On", 1) });
        }

        [Fact]
        public void FlagPropertySelectsTheOptionOfAStoredKey()
        {
            var p = OffOn();
            p.StorageValue = (byte)1;

            Assert.Equal("On", p.SelectedFlag.Value);
            Assert.Equal("On", p.Value);
        }

        [Fact]
        public void LimitedPropertyRefusesAValueOutsideItsRangeAndKeepsTheOldOne()
        {
            // The arguments 10 and 20 act as the bounds, since 15 is kept and 21 is refused;
            // Assert.Throws needs the exact type Exception, not a subclass.
            var p = new BasicLimitedProperty<ushort>(7, 10, 20);
            p.Value = (ushort)15;

            Assert.Throws<Exception>(() => p.Value = (ushort)21);
            Assert.Equal((ushort)15, p.Value);
        }

        [Fact]
        public void ScaledPropertyMapsRawToValueAndBack()
        {
            // The values fit raw = value × 100 − 400: −4094 reads back as (−4094 + 400) / 100 =
            // −36.94, and 25.5 is stored as 2550 − 400 = 2150.
            var p = new ScaledProperty<short>(0, 100f, -400f);

            p.StorageValue = (short)-4094;
            Assert.Equal(-36.94f, (float)p.Value, 3);
            Assert.Equal((short)-4094, p.StorageValue);
            p.Value = 25.5f;
            Assert.Equal((short)2150, p.StorageValue);
        }

        [Fact]
        public void StatusPropertyPacksLinkedPropertiesIntoItsBitsAndUnpacksThemClearingTheirPending()
        {
            var flag = OffOn();
            var delay = new BasicLimitedProperty<byte>(1, 0, 7);
            var status = new StatusProperty<ushort>(1);
            // The values fit a 1-bit field at bit 0 and a 3-bit field at bit 1: 1 | 5 << 1 = 0xB,
            // and 0xC = 1100b unpacks to flag 0 (Off) and delay 110b = 6.
            status.AddItemProperty(flag, 1, 0);
            status.AddItemProperty(delay, 3, 1);
            flag.StorageValue = (byte)1;
            delay.Value = (byte)5;

            Assert.Equal((ushort)0xB, status.StorageValue);

            // Pending is set by hand here so the test can show that writing the status word clears
            // it.
            flag.Pending = true;
            delay.Pending = true;
            status.StorageValue = (ushort)0xC;
            Assert.Equal("Off", flag.SelectedFlag.Value);
            Assert.Equal((byte)6, delay.Value);
            Assert.False(flag.Pending);
            Assert.False(delay.Pending);
        }
    }
}
