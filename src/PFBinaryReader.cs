/*
 * BinaryReader for the layout PFBinaryWriter produces. Vectors are consecutive floats in x, y, z,
 * w order, and each wider reader builds on the narrower one; quaternions and colours are read as a
 * Vector4. Arrays start with an Int32 count. String arrays then hold length-prefixed strings, and
 * numeric arrays hold one raw block of count times element-size bytes.
 */
using UnityEngine;
using System.IO;
using System;
using Garmerel;

public class PFBinaryReader : BinaryReader
{
  public PFBinaryReader(Stream stream) : base (stream)
  {
  }

  public Vector2 ReadVector2()
  {
    Vector2 vector = new Vector2
    {
      x = ReadSingle(),
      y = ReadSingle()
    };
    return vector;
  }

  public Vector3 ReadVector3()
  {
    Vector3 vector = ReadVector2();
    vector.z = ReadSingle();
    return vector;
  }

  public Vector4 ReadVector4()
  {
    Vector4 vector = ReadVector3();
    vector.w = ReadSingle();
    return vector;
  }

  public int[] ReadIntArray()
  {
    return ReadNumericArray<int>();
  }

  public string[] ReadStringArray()
  {
    int size = ReadInt32();
    string[] array = new string[size];
    for (int i = 0; i < array.Length; i++)
    {
      array[i] = ReadString();
    }
    return array;
  }

  public float[] ReadFloatArray()
  {
    return ReadNumericArray<float>();
  }

  public Quaternion ReadQuaternion()
  {
    Vector4 v = ReadVector4();
    var result = new Quaternion(v.x, v.y, v.z, v.w);
    return result;
  }

  public Color ReadColor()
  {
    Vector4 v = ReadVector4();
    return new Color(v.x, v.y, v.z, v.w);
  }

  T[] ReadNumericArray<T>()
  {
    int size = ReadInt32();
    var array = new T[size];
    if (array.Length == 0)
    {
      return array;
    }
    int sSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
    // Ints and floats are four bytes each, so a count of 3 reads 12 bytes.
    int totalSize = sSize*size;

    Byte[] d = ReadBytes(totalSize);
    Buffer.BlockCopy(d, 0, array, 0, totalSize);
    return array;
  }
}
