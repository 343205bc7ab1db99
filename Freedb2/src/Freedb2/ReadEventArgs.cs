/*
 * Event data for reading: one class carries a byte buffer with its size, the other reports
 * progress and holds a cancel flag that a handler may set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Web;

namespace Freedb2;

public partial class DataReadEventArgs : EventArgs
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DataReadEventArgs(byte[] data, uint size)
	{
		EnsureRuntime();
		InitializeInstance(this);
		Data = data;
		// The size is stored as given and is not compared with the array's length.
		DataSize = size;
	}

	public byte[] Data
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
	}

	public uint DataSize
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void EnsureRuntime()
	{
		RuntimeSupport.Current.EnsureInitialized();
	}
}

public partial class ReadProgressEventArgs : EventArgs
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public ReadProgressEventArgs(uint bytes2read, uint bytesread)
	{
		EnsureRuntime();
		InitializeInstance(this);
		Bytes2Read = bytes2read;
		BytesRead = bytesread;
	}

	public uint Bytes2Read
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
	}

	public uint BytesRead
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
	}

	/// <summary>
	/// This is the only settable member, so it is the way a handler signals back; it stays false
	/// until set.
	/// </summary>
	public bool CancelRead
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void EnsureRuntime()
	{
		RuntimeSupport.Current.EnsureInitialized();
	}
}
