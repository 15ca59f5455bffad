/*
 * Converts between a raw stored number of type T and a float Value, using Value = (raw - Offset) /
 * Scale and raw = round(Value * Scale + Offset).
 */
using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
	[Serializable]
	[DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
	public class ScaledProperty<T> : LimitedProperty<float>
	{
		public ScaledProperty()
			: base()
		{
		}

		public ScaledProperty(long id, float scale, float offset)
			: base()
		{
			Id = id;
			Scale = scale;
			Offset = offset;
		}

		public ScaledProperty(long id, float scale, float offset, float min, float max)
			: base()
		{
			Id = id;
			Scale = scale;
			Offset = offset;
			MinValue = min;
			MaxValue = max;
		}

		[DataMember] public float Scale { get; set; }

		[DataMember]
		public float Offset { get; set; }

		public override object StorageValue
		{
			get
			{
				// The raw value is recomputed from Value on every read. With Scale 0.5 and Offset
				// 10, raw 30 gives Value 40, and reading it back gives 30 again.
				base.StorageValue = scaleOut(Value);
				return base.StorageValue;
			}
			set
			{
				dynamic val = value;
				Value = this.scaleIn(val);
				base.StorageValue = val;
			}
		}

		private float scaleIn(dynamic val)
		{
			// A Scale of zero gives infinity or NaN rather than an exception, because the
			// arithmetic is floating-point.
			return (float)((val - Offset) / Scale);
		}

		private T scaleOut(dynamic val)
		{
			// The result is rounded and cast to T, so the raw value keeps the storage type T while
			// Value stays float.
			return (T)Math.Round(val * Scale + Offset);
		}
	}
}
