/*
 * Holds resource keys for the add-in's status and dialog messages as compile-time string
 * constants. The struct has no instance data, and each value is the key that is looked up, not the
 * text that is shown.
 */
using System.Resources;

namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// Provides the names of the resources used for static messages displayed by the Test Studio Add-in.
	/// </summary>
	internal struct AddinMessagesResourceNames
	{
		/// <summary>
		/// Each value must match a resource entry name exactly. The field name is only the
		/// code-side alias, so renaming a field leaves lookups intact, but editing a string changes
		/// which entry is found.
		/// </summary>
		public const string CannotLoadTestHierarchy	  = @"strMsgCannotLoadTestHierarchy";
		public const string MissingTestTarget					= @"strMsgMissingTestTarget";
		public const string ScanningTestHierarchy			  = @"strMsgScanningTestHierarchy";
		public const string BuiltTestHierarchy					= @"strMsgBuiltTestHierarchy";
		public const string FailedScanningTestHierarchy = @"strMsgFailedScanningTestHierarchy";
		public const string UpdatingOutdatedTargets			= @"strMsgUpdatingOutdatedTargets";
		public const string Starting 							= @"strMsgStarting";
		public const string SplashLoading 						= @"strMsgSplashLoading";
		public const string SplashInit 							= @"strMsgSplashInit";
		public const string SplashScanning 						= @"strMsgSplashScanning";
		public const string SplashWindows 						= @"strMsgSplashWindows";
		public const string SplashEvents 						= @"strMsgSplashEvents";
		public const string TestingStarted 						= @"strMsgTestingStarted";
		public const string AllTestsPassed						= @"strMsgAllTestsPassed";
		public const string SomeTestsFailed 					= @"strMsgSomeTestsFailed";
		/// <summary>
		/// This key leaves out "Version" although the field name keeps it, so search by the string
		/// when matching this constant to its resource entry.
		/// </summary>
		public const string TrialVersionLimitation				= @"strMsgTrialLimitation";
		public const string TrialVersionLock 					= @"strMsgTrialLock";
		public const string TestExecutionFailure			  = @"strMsgTestExecutionFailure";
		public const string UninstallConfirmation				= @"strMsgUninstallConfirmation";
		public const string ImportProfile						= @"strMsgImportProfile";
		public const string ImportingProfile					= @"strMsgImportingProfile";
	}
}
