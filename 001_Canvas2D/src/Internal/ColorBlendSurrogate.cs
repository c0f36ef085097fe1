/*
 * Lets a ColorBlend be serialized by storing its Colors and Positions arrays under two key names
 * taken from KeyNameLookup.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
	sealed class ColorBlendSurrogate:ISerializationSurrogate
	{
		public ColorBlendSurrogate()
		{
		}

		public void GetObjectData(object obj,SerializationInfo info,StreamingContext context)
		{
			ColorBlend cb=(ColorBlend)obj;
			info.AddValue(KeyNameLookup.Get(3379),cb.Colors);
			info.AddValue(KeyNameLookup.Get(3382),cb.Positions);
		}

		/// <summary>
		/// Builds a new ColorBlend from the same two keys, so both methods must use matching lookup
		/// ids.
		/// </summary>
		public object SetObjectData(object obj,SerializationInfo info,StreamingContext context,ISurrogateSelector selector)
		{
			ColorBlend cb=new ColorBlend();
			cb.Colors=(Color[])info.GetValue(KeyNameLookup.Get(3379),typeof(Color[]));
			cb.Positions=(float[])info.GetValue(KeyNameLookup.Get(3382),typeof(float[]));
			return cb;
		}
	}
}
