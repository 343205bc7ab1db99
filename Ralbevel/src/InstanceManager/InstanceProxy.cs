/*
 * A remotable object whose one instance method records a first-instance flag and an argument list
 * in static fields. The static properties read those fields back, and every InstanceProxy in the
 * same application domain shares them.
 */
namespace Ralbevel.InstanceManager
{
	#region Using Directives

	using System;
	using System.Runtime.CompilerServices;
    using System.Security.Permissions;

	#endregion

    /// <summary>
    /// Callers must hold full trust under code access security to use this type.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
	[Serializable]
	internal class InstanceProxy : MarshalByRefObject
	{
		#region Static Fields

		/// <summary>
		/// Because this field is static, a call made through a remote proxy writes it in the domain
		/// that hosts the object.
		/// </summary>
		private static bool isFirstInstance;
		private static string[] commandLineArgs;
		#endregion

		#region Properties

		public static bool IsFirstInstance
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isFirstInstance;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set
			{
				isFirstInstance = value;
			}
		}

		public static string[] CommandLineArgs
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return commandLineArgs;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set
			{
				commandLineArgs = value;
			}
		}

		#endregion

		#region InstanceCallbackManagerListener

		/// <summary>
		/// Being an instance method, it can be called through a remoting proxy, yet it overwrites
		/// the shared static values, so a second call replaces the first.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetCommandLineArgs(bool isFirstInstance, string[] commandLineArgs)
		{
			IsFirstInstance = isFirstInstance;
			CommandLineArgs = commandLineArgs;
		}

		#endregion

		#region (De)Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public InstanceProxy()
		{
		}

		#endregion
	}
}
