/*
 * Keeps a string property tied to a list of options, each pairing a stored Key with a shown Value.
 * Assigning the option list selects its first entry. Setting SelectedFlag, Value or the generic
 * raw StorageValue finds the matching option and keeps selection, Value and StorageValue in step.
 * The generic subclass fixes the key type as byte, ushort or uint.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
	[Serializable]
	[DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties", IsReference = true)]
	[KnownType("GetKnownTypes")]
	public abstract class FlagProperty : Property<string>
	{
		/// <summary>
		/// Lets the data contract serializer resolve the three closed generic subclasses when it
		/// reads a FlagProperty reference.
		/// </summary>
		static Type[] GetKnownTypes()
		{
			return new Type[]{
				typeof(FlagProperty<byte>),
				typeof(FlagProperty<ushort>),
				typeof(FlagProperty<uint>)
			};
		}

		public FlagProperty() { }

		[DataMember]
		private List<FlagOption> flagOptions = new List<FlagOption>();
		public List<FlagOption> FlagOptions { get { return flagOptions; } set { flagOptions = value; if (flagOptions.Count > 0) SelectedFlag = flagOptions[0]; } }

		private FlagOption selectedFlag;
		public FlagOption SelectedFlag
		{
			get
			{
				// selectedFlag is not a data member, so after deserialization it is rebuilt here
				// from the stored key; with no match it stays null.
				if (selectedFlag == null)
				{
					foreach (FlagOption opt in FlagOptions)
						if (opt.Key == base.StorageValue)
							selectedFlag = opt;
				}

				return selectedFlag;
			}
			set
			{
				if (this.FlagOptions == null)
					return;

				// A value that is not in the list changes nothing. The base calls go straight to
				// Property<string>, so the generic StorageValue override is not re-entered.
				foreach (FlagOption opt in FlagOptions)
				{
					if (opt.Equals(value))
					{
						this.selectedFlag = value;
						base.Value = value.Value;
						base.StorageValue = value.Key;
					}
				}
			}
		}

		public new string Value
		{
			get { return (string)base.Value; }
			set
			{
				foreach (FlagOption opt in FlagOptions)
				{
					if (opt.Value.Equals(value))
						SelectedFlag = opt;
				}

				base.Value = value;
			}
		}
	}

	[Serializable]
	[DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
	[KnownType("GetKnownTypes")]
	public class FlagProperty<T> : FlagProperty
	{
		static Type[] GetKnownTypes()
		{
			return new Type[]{
				typeof(FlagProperty<byte>),
				typeof(FlagProperty<ushort>),
				typeof(FlagProperty<uint>)
			};
		}

		public FlagProperty() : base() { }

		public FlagProperty(List<FlagOption> flagOptions)
			: base()
		{
			this.FlagOptions = flagOptions;
		}

		public override dynamic StorageValue
		{
			get
			{
				return base.StorageValue;
			}
			set
			{
				base.StorageValue = (T)(dynamic)value;

				if (FlagOptions == null)
					return;

				// Search through flag options for matching key and set to selected
				foreach (FlagOption<T> opt in FlagOptions)
				{
					if (value == opt.Key)
						this.SelectedFlag = opt;
				}

			}
		}
	}
}
