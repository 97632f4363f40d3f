/*
 * BinaryWriter that adds Unity types and arrays in the layout PFBinaryReader reads. Wider vectors
 * write their narrower part first, so a Vector4 becomes x, y, z, w floats. Quaternions and colours
 * go through Vector4, and enums are written as Int32. Every array first writes its Int32 count,
 * and an empty array stops there.
 */
using UnityEngine;
using System.IO;
using System;
using Garmerel;

public class PFBinaryWriter : BinaryWriter
{

  public PFBinaryWriter(Stream stream) : base (stream)
  {
  }

  public void Write(Vector3 vector)
  {
    Write((Vector2)vector);
    Write(vector.z);
  }

  public void Write(Vector2 vector)
  {
    Write(vector.x);
    Write(vector.y);
  }

  public void Write(Vector4 vector)
  {
    Write((Vector3)vector);
    Write(vector.w);
  }

  public void Write(Quaternion quaternion)
  {
    Vector4 vector = new Vector4(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
    Write(vector);
  }

  public void Write(Enum enm)
  {
    Write(Convert.ToInt32(enm));
  }

  /// <summary>
  /// Throws on null before anything is written, so the stream is left unchanged in that case.
  /// </summary>
  bool is_need_write_elems(Array array)
  {
    if (array == null)
    {
      throw new ArgumentNullException("Input array is null!");
    }
    Write(array.Length);
    return (array.Length != 0);
  }

  public void Write(int[] array)
  {
    WriteNumericArray(array);
  }

  public void Write(float[] array)
  {
    WriteNumericArray(array);
  }

  public void Write(Color color)
  {
    Write(new Vector4(color.r, color.g, color.b, color.a));
  }

  public void Write(string[] array)
  {
    if (is_need_write_elems(array))
    {
      for (int i = 0; i < array.Length; ++i)
      {
        Write(array[i]);
      }
    }
  }

  void WriteNumericArray(Array array)
  {
    if (is_need_write_elems(array))
    {
      // Element size comes from the first element's runtime type, and Write(byte[]) emits the
      // block with no extra length prefix.
      int size = System.Runtime.InteropServices.Marshal.SizeOf(array.GetValue(0).GetType());
      Byte[] buffer = new Byte[size * array.Length];

      Buffer.BlockCopy(array, 0, buffer, 0, buffer.Length);
      Write(buffer);
    }
  }
}
