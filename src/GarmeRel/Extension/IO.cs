/*
 * Extension methods that turn a serializable object into bytes with BinaryFormatter and back.
 * FromByteArray copies the bytes into a stream, rewinds it, then deserializes and casts the result
 * to T.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Garmerel.Extension
{
  public static class IO
  {
    public static byte[] ToByteArray(this object obj)
    {
      BinaryFormatter bf = new BinaryFormatter();
			MemoryStream   ms = new MemoryStream();
      bf.Serialize(ms, obj);
      return ms.ToArray();
    }

    public static T FromByteArray<T>(this byte[] byteArray)
    {
      MemoryStream ms = new MemoryStream();
      BinaryFormatter binaryFormatter = new BinaryFormatter();
      ms.Write(byteArray,0,byteArray.Length);
      ms.Position = 0;
      return (T)binaryFormatter.Deserialize(ms);
    }
  }
}
