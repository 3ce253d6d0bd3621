// Stand-in for the native 3D engine and its binding (no drawing): StringPtr and CharPointer, the native string handles.
using System;
using System.Runtime.InteropServices;

namespace QUADATO.Harness.Interop
{
	/// <summary>Owns unmanaged ANSI and wide copies of a string; a null string gives null pointers.</summary>
	public sealed class StringPtr : IDisposable
	{
		private IntPtr _ansi;
		private IntPtr _wide;

		public StringPtr(string s)
		{
			if (s != null)
			{
				_ansi = Marshal.StringToHGlobalAnsi(s);
				_wide = Marshal.StringToHGlobalUni(s);
			}
		}

		~StringPtr() { Free(); }

		public static implicit operator StringPtr(string s) { return new StringPtr(s); }

		public static implicit operator CharPointer(StringPtr s) { return s == null ? default(CharPointer) : s.ToCharPointer(); }

		public CharPointer ToCharPointer() { return new CharPointer(_ansi); }

		public unsafe char* ToWCharPointer() { return (char*)_wide; }

		public void Dispose()
		{
			Free();
			GC.SuppressFinalize(this);
		}

		private void Free()
		{
			if (_ansi != IntPtr.Zero) Marshal.FreeHGlobal(_ansi);
			if (_wide != IntPtr.Zero) Marshal.FreeHGlobal(_wide);
			_ansi = IntPtr.Zero;
			_wide = IntPtr.Zero;
		}
	}

	/// <summary>A pointer to a native ANSI string (a null pointer means a null string).</summary>
	public readonly struct CharPointer
	{
		public readonly IntPtr Pointer;

		public CharPointer(IntPtr pointer) { Pointer = pointer; }

		public bool IsNull { get { return Pointer == IntPtr.Zero; } }

		/// <summary>Reads the string back; null for a null pointer.</summary>
		public string Value { get { return Pointer == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(Pointer); } }

		public override string ToString() { return Value; }
	}
}
