using System.Runtime.Serialization;
using System.Linq;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
    using System;

    /// <summary>
    /// Read only property containing all the status flags from a device.
    /// Individual flags can be linked to separate, writeable BaseProperty derived types.
    /// Linked properties will get / set the corresponding bits in this status on get/set.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.co.uk/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
    public class StatusProperty<T> : StatusProperty
    {
        public StatusProperty()
        {
            
        }

        public StatusProperty(long id)
        {
            Id = id;
        }

        /// <summary>
        /// When pending is set on the top level (not individual bits), this updates
        /// the pending value on all linked properties.
        /// </summary>
        public override bool Pending
        {
            get { return base.Pending; }
            set
            {
                base.Pending = value;

                if (Items == null) return;

                foreach (var item in Items)
                {
                    // Sets the same pending state on every linked property, whichever bits it
                    // covers.
                    item.LinkedProp.Pending = value;
                }
            }
        }

        public override dynamic StorageValue
        {
            get
            {
                // Every read rebuilds the register from the linked properties, so a value stored
                // earlier is overwritten by their current bits.
                base.StorageValue = collapseItems();
                return base.StorageValue;
            }

            set
            {
                base.StorageValue = (T) value;
                expandItems(base.StorageValue);
            }
        }

        private T collapseItems()
        {
            dynamic sum = 0;
            if (Items == null) return (T) sum;

            foreach (StatusItemProperty item in Items)
            {
                // Keeps only the low BitSize bits of the linked value, then shifts them to
                // BitStart. For example, BitSize 3 and BitStart 4 give mask 7, so a value of 5
                // becomes 0x50. Each item's bits are ORed in, so items whose ranges overlap merge
                // together.
                sum |= (T) ((item.LinkedProp.StorageValue & (uint) (Math.Pow(2, item.BitSize) - 1)) << item.BitStart);
            }
            return (T) sum;
        }

        private void expandItems(dynamic flags)
        {
            if (Items == null) return;

            foreach (StatusItemProperty item in Items)
            {
                // Reverses the packing. The register is shifted down by BitStart and masked to
                // BitSize bits, so a register of 0x50 with BitStart 4 and BitSize 3 gives 5.
                item.LinkedProp.StorageValue = (T) ((flags >> item.BitStart) & (uint) (Math.Pow(2, item.BitSize) - 1));
                // The linked value now matches the device, so its pending flag is cleared. The
                // top-level Pending is left unchanged.
                item.LinkedProp.Pending = false;
            }
        }
    }
}
