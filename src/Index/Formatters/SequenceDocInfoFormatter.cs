/*
 * Writes a SequenceDocInfo as a flat record: four bytes of document id, four bytes of boost, then
 * the value converted to bytes by ObjectConverter, which fills the rest. Deserialize reads the
 * same layout back in the same order and rebuilds the object from the three parts.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Zendarel.Helpers;

namespace Zendarel.Index.Formatters
{
	class SequenceDocInfoFormatter : IFormatter
	{
		IFormatter formatter;
		SerializationBinder binder;
		StreamingContext context;
		SurrogateSelector surrogateSelector;

		public SequenceDocInfoFormatter()
		{
			formatter = new BinaryFormatter();
		}

		#region IFormatter 成员

		public SerializationBinder Binder
		{
			get
			{
				return binder;
			}
			set
			{
				binder = value;
			}
		}

		public StreamingContext Context
		{
			get
			{
				return context;
			}
			set
			{
				context = value;
			}
		}

		public object Deserialize(Stream serializationStream)
		{
			Stream s = serializationStream;
			byte[] b = new byte[4];
			s.Read( b, 0, 4 );
			int id = BitConverter.ToInt32( b, 0 );
			s.Read( b, 0, 4 );
			float boost = BitConverter.ToSingle( b, 0 );
			// The value's length is taken as the whole stream length minus the eight header bytes,
			// so the record must start at position 0 and fill the stream; for example, a 20-byte
			// stream leaves 12 bytes for the value.
			byte[] n = new byte[s.Length - 8];
			s.Read( n, 0, n.Length );
			object value = ObjectConverter.BytesToObject( n );
			return new SequenceDocInfo( value, id, boost );
		}

		public void Serialize(Stream serializationStream, object graph)
		{
			Stream s = serializationStream;
			SequenceDocInfo info = graph as SequenceDocInfo;
			// Both numbers are written in the machine's byte order, which matches the BitConverter
			// calls on the reading side.
			s.Write( BitConverter.GetBytes( info.DocId ), 0, 4 );
			s.Write( BitConverter.GetBytes( info.Boost ), 0, 4 );
			byte[] value = ObjectConverter.ObjectToBytes( info.Value );
			s.Write( value, 0, value.Length );
		}

		public ISurrogateSelector SurrogateSelector
		{
			get
			{
				return surrogateSelector;
			}
			set
			{
				// The value is cast to the concrete SurrogateSelector type, so assigning any other
				// ISurrogateSelector implementation throws InvalidCastException.
				surrogateSelector = (SurrogateSelector)value;
			}
		}

		#endregion
	}
}
