/*
 * Stores a blittable value XORed byte by byte with a random per-instance key, converting through
 * unmanaged memory on every read and write. The value property decrypts and encrypts, and the
 * implicit conversions let it stand in for T.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace ProtectedVaribles
{
	public class Encrypted<T> where T:IConvertible{
		//XOR key
		private byte magicByte;
		private byte[] encryptedData = new byte[sizeOfT];
		/// <summary>
		/// Unmanaged size of T, so an int gives a 4-byte buffer.
		/// </summary>
		static int sizeOfT = Marshal.SizeOf(typeof(T));
		System.Random rand = new System.Random();
	
		public Encrypted(T v)
		{
			magicByte = (byte)(rand.Next(255));
			value = v;
		}
		
		public T value
		{
			get
			{
				return Decrypt(magicByte);
			}
			
			set
			{
				Encrypt(value, magicByte);
			}
		}
		
		T Decrypt(byte key)
		{
			byte[] b = new byte[sizeOfT];
			int i;
			
			for(i = 0; i < encryptedData.Length; i++)
			{
				// XOR with the same key undoes the write in Encrypt.
				b[i] = (byte)(encryptedData[i] ^ key);
			}
			
			IntPtr iPtr = Marshal.AllocHGlobal(sizeOfT);
			
			Marshal.Copy(b, 0, iPtr, sizeOfT);
			
			T result = (T)Marshal.PtrToStructure(iPtr, typeof(T));
			
			Marshal.FreeHGlobal(iPtr);
			
			return result;
		}
		
		void Encrypt(T value, byte key)
		{
			IntPtr iPtr = Marshal.AllocHGlobal(sizeOfT);
			
			//***WARNING***
			//Marshal.StructureToPtr exhibits peculiar behavior when it
			//comes to marshaling strings, this causes problems when
			//compiling for MONO, DO NOT USE STRINGS W/ THIS CLASS
			
			Marshal.StructureToPtr(value, iPtr, false);
			
			Marshal.Copy(iPtr, encryptedData, 0, sizeOfT);
			
			int i;
			
			for(i = 0; i < encryptedData.Length; i++)
			{
				encryptedData[i] = (byte)(encryptedData[i] ^ key);
			}
			
			Marshal.FreeHGlobal(iPtr);
		}
		
		public static implicit operator T(Encrypted<T> v)
		{
			return v.value;
		}
		
		/// <summary>
		/// Each conversion builds a new instance with its own key.
		/// </summary>
		public static implicit operator Encrypted<T>(T v)
		{
			return new Encrypted<T>(v);
		}
	}
}
