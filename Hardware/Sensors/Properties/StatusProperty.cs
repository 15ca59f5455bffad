/*
 * Holds a string status property together with a list of items, each linking another property to a
 * bit field given by its size and starting bit. Items are added through AddItemProperty. The list
 * accepts duplicates and does not check bit ranges.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
	[Serializable]
	[DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
	[KnownType("GetKnownTypes")]
	public abstract class StatusProperty : Property<string>
	{
		/// <summary>
		/// Exposes the byte, ushort and uint subclasses to the data contract serializer.
		/// </summary>
		static Type[] GetKnownTypes()
		{
			return new Type[]{
				typeof(StatusProperty<byte>),
				typeof(StatusProperty<ushort>),
				typeof(StatusProperty<uint>)
			};
		}

		public StatusProperty()
			: base()
		{
		}

		[DataMember]
		public List<StatusItemProperty> Items { get; set; } = new List<StatusItemProperty>();

		public void AddItemProperty(BaseProperty itemProp, int bitSize, int bitStart)
		{
			// Items can be null if it was assigned null, so the list is re-created before adding.
			if (Items == null)
				Items = new List<StatusItemProperty>();

			Items.Add(new StatusItemProperty(itemProp, bitSize, bitStart));
		}

		[Serializable]
		[DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
		public class StatusItemProperty
		{
			public StatusItemProperty()
			{
			}

			public StatusItemProperty(BaseProperty linkedProp, int bitSize, int bitStart)
			{
				LinkedProp = linkedProp;
				BitSize = bitSize;
				BitStart = bitStart;
			}

			[DataMember]
			public BaseProperty LinkedProp { get; set; }

			[DataMember]
			public int BitSize { get; set; }

			[DataMember]
			public int BitStart { get; set; }
		}
	}
}
