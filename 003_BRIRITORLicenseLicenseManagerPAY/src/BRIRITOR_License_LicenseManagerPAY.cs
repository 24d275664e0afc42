/*
 * Holds one process-wide licensing state in static fields behind plain static properties, and lets
 * a host plug in the license logic through four static events. Callers subscribe handlers first.
 * The static methods InvalidateLicense, CheckConfirmationCode, LoadLicense and ReactivateLicense
 * then forward their arguments to the subscribed delegate. With no subscriber they fall back to an
 * empty string, false or no action. The same namespace adds an installer subclass, a
 * COM-registered Lock subclass and the EvaluationType enum that the evaluationType field uses.
 */
#pragma warning disable 108, 114, 219, 162

public partial class LicenseService
{
	/// <summary>
	/// A subscriber gets a hardware ID and a confirmation code and returns whether they match. The
	/// parameter name is spelled as it stands.
	/// </summary>
	public delegate bool CheckConfirmationCodeEventHandler(string harwareID, string confirmationCode);

	public delegate string InvalidateLicenseEventHandler();

	/// <summary>
	/// No property setter in this class checks its value, so any caller can overwrite any of these
	/// fields at any time.
	/// </summary>
	private static bool licensed = false;

	private static bool evaluationLockEnabled = false;

	private static bool expirationDateLockEnabled = false;

	private static bool numberOfUsesLockEnabled = false;

	private static bool numberOfInstancesLockEnabled = false;

	private static bool hardwareLockEnabled = false;

	/// <summary>
	/// Evaluation_Time and Evaluation_Time_Current are stored side by side. Nothing here compares
	/// them or applies evaluationType to them.
	/// </summary>
	private static int evaluationTime = 0;

	private static int evaluationTimeCurrent = 0;

	private static string hardwareId = "####-####-####-####-####";

	private static string licenseHardwareId = "####-####-####-####-####";

	private static int numberOfUses = 1;

	private static int numberOfInstances = 0;

	private static int numberOfUsesCurrent = 1;

	private static global::EvaluationType evaluationType = global::EvaluationType.Trial_Days;

	/// <summary>
	/// This is read from the local clock once, when the type is first initialised. It holds that
	/// instant until Expiration_Date is assigned.
	/// </summary>
	private static global::System.DateTime expirationDate = global::System.DateTime.Now;

	/// <summary>
	/// SortedList keeps its entries ordered by key. The setter replaces the whole instance, so
	/// references obtained earlier keep pointing at the old list.
	/// </summary>
	private static global::System.Collections.SortedList keyValueList = new global::System.Collections.SortedList();

	/// <summary>
	/// Starts as an empty array rather than null, so reading License.Length is valid before any
	/// license is loaded.
	/// </summary>
	private static byte[] license = new byte[0];

	private static global::LicenseService.InvalidateLicenseEventHandler invalidateLicenseHandler;

	private static global::LicenseService.CheckConfirmationCodeEventHandler checkConfirmationCodeHandler;

	private static global::LicenseService.LoadLicenseEventHandler loadLicenseHandler;

	private static global::LicenseService.ReactivateLicenseEventHandler reactivateLicenseHandler;

	/// <summary>
	/// A private constructor blocks instances, so all state is shared through the static members.
	/// </summary>
	private LicenseService()
	{
	}

	public static event global::LicenseService.InvalidateLicenseEventHandler InvalidateLicenseEvent
	{
		// Synchronized on a static accessor locks on the type. Concurrent add and remove calls
		// therefore cannot lose a handler while the delegate chain is rebuilt.
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add
		{
			global::LicenseService.invalidateLicenseHandler = (global::LicenseService.InvalidateLicenseEventHandler)global::System.Delegate.Combine(global::LicenseService.invalidateLicenseHandler, value);
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove
		{
			global::LicenseService.invalidateLicenseHandler = (global::LicenseService.InvalidateLicenseEventHandler)global::System.Delegate.Remove(global::LicenseService.invalidateLicenseHandler, value);
		}
	}

	/// <summary>
	/// If several handlers are combined, invoking the delegate runs each one in order and returns
	/// only the last handler's string.
	/// </summary>
	public static string InvalidateLicense()
	{
		bool flag = global::LicenseService.invalidateLicenseHandler != null;
		if (flag)
		{
			return global::LicenseService.invalidateLicenseHandler();
		}
		// With nothing subscribed, an empty string is the result.
		return "";
	}

	public static event global::LicenseService.CheckConfirmationCodeEventHandler CheckConfirmationCodeEvent
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add
		{
			global::LicenseService.checkConfirmationCodeHandler = (global::LicenseService.CheckConfirmationCodeEventHandler)global::System.Delegate.Combine(global::LicenseService.checkConfirmationCodeHandler, value);
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove
		{
			global::LicenseService.checkConfirmationCodeHandler = (global::LicenseService.CheckConfirmationCodeEventHandler)global::System.Delegate.Remove(global::LicenseService.checkConfirmationCodeHandler, value);
		}
	}

	/// <summary>
	/// The result is false when no handler is subscribed. With several handlers, only the last
	/// one's bool is returned, so an earlier false can be overridden.
	/// </summary>
	public static bool CheckConfirmationCode(string harwareID, string confirmationCode)
	{
		bool flag = global::LicenseService.checkConfirmationCodeHandler != null;
		bool result;
		if (flag)
		{
			result = global::LicenseService.checkConfirmationCodeHandler(harwareID, confirmationCode);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public static event global::LicenseService.LoadLicenseEventHandler LoadLicenseEvent
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add
		{
			global::LicenseService.loadLicenseHandler = (global::LicenseService.LoadLicenseEventHandler)global::System.Delegate.Combine(global::LicenseService.loadLicenseHandler, value);
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove
		{
			global::LicenseService.loadLicenseHandler = (global::LicenseService.LoadLicenseEventHandler)global::System.Delegate.Remove(global::LicenseService.loadLicenseHandler, value);
		}
	}

	/// <summary>
	/// Does nothing when no handler is subscribed. The byte array is passed as given, without any
	/// check.
	/// </summary>
	public static void LoadLicense(byte[] license)
	{
		bool flag = global::LicenseService.loadLicenseHandler != null;
		if (flag)
		{
			global::LicenseService.loadLicenseHandler(license);
		}
	}

	public static event global::LicenseService.ReactivateLicenseEventHandler ReactivateLicenseEvent
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add
		{
			global::LicenseService.reactivateLicenseHandler = (global::LicenseService.ReactivateLicenseEventHandler)global::System.Delegate.Combine(global::LicenseService.reactivateLicenseHandler, value);
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove
		{
			global::LicenseService.reactivateLicenseHandler = (global::LicenseService.ReactivateLicenseEventHandler)global::System.Delegate.Remove(global::LicenseService.reactivateLicenseHandler, value);
		}
	}

	/// <summary>
	/// Same forwarding pattern as CheckConfirmationCode. The result is false without a subscriber,
	/// and the last handler's answer wins with several.
	/// </summary>
	public static bool ReactivateLicense(string code)
	{
		bool flag = global::LicenseService.reactivateLicenseHandler != null;
		bool result;
		if (flag)
		{
			result = global::LicenseService.reactivateLicenseHandler(code);
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The file is only opened when a load handler exists, so without one a missing or unreadable
	/// path causes no error.
	/// </summary>
	public static void LoadLicense(string filename)
	{
		bool flag = global::LicenseService.loadLicenseHandler != null;
		if (flag)
		{
			// FileMode.Open makes a nonexistent file throw instead of creating an empty one.
			global::System.IO.FileStream fileStream = new global::System.IO.FileStream(filename, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read);
			// The buffer is sized from the stream length so the whole file is read into memory in
			// one call.
			byte[] array = new byte[fileStream.Length];
			fileStream.Read(array, 0, array.Length);
			fileStream.Close();
			// Hands the bytes to the byte-array overload, which checks the handler again before
			// invoking it.
			global::LicenseService.LoadLicense(array);
		}
	}

	public static bool Licensed
	{
		get
		{
			return global::LicenseService.licensed;
		}
		set
		{
			global::LicenseService.licensed = value;
		}
	}

	public static string HardwareID
	{
		get
		{
			return global::LicenseService.hardwareId;
		}
		set
		{
			global::LicenseService.hardwareId = value;
		}
	}

	public static string License_HardwareID
	{
		get
		{
			return global::LicenseService.licenseHardwareId;
		}
		set
		{
			global::LicenseService.licenseHardwareId = value;
		}
	}

	public static bool Evaluation_Lock_Enabled
	{
		get
		{
			return global::LicenseService.evaluationLockEnabled;
		}
		set
		{
			global::LicenseService.evaluationLockEnabled = value;
		}
	}

	public static bool Expiration_Date_Lock_Enable
	{
		get
		{
			return global::LicenseService.expirationDateLockEnabled;
		}
		set
		{
			global::LicenseService.expirationDateLockEnabled = value;
		}
	}

	public static bool Number_Of_Uses_Lock_Enable
	{
		get
		{
			return global::LicenseService.numberOfUsesLockEnabled;
		}
		set
		{
			global::LicenseService.numberOfUsesLockEnabled = value;
		}
	}

	public static bool Number_Of_Instances_Lock_Enable
	{
		get
		{
			return global::LicenseService.numberOfInstancesLockEnabled;
		}
		set
		{
			global::LicenseService.numberOfInstancesLockEnabled = value;
		}
	}

	public static bool Hardware_Lock_Enabled
	{
		get
		{
			return global::LicenseService.hardwareLockEnabled;
		}
		set
		{
			global::LicenseService.hardwareLockEnabled = value;
		}
	}

	public static int Evaluation_Time
	{
		get
		{
			return global::LicenseService.evaluationTime;
		}
		set
		{
			global::LicenseService.evaluationTime = value;
		}
	}

	public static int Evaluation_Time_Current
	{
		get
		{
			return global::LicenseService.evaluationTimeCurrent;
		}
		set
		{
			global::LicenseService.evaluationTimeCurrent = value;
		}
	}

	public static int Number_Of_Uses_Current
	{
		get
		{
			return global::LicenseService.numberOfUsesCurrent;
		}
		set
		{
			global::LicenseService.numberOfUsesCurrent = value;
		}
	}

	public static int Number_Of_Uses
	{
		get
		{
			return global::LicenseService.numberOfUses;
		}
		set
		{
			global::LicenseService.numberOfUses = value;
		}
	}

	public static int Number_Of_Instances
	{
		get
		{
			return global::LicenseService.numberOfInstances;
		}
		set
		{
			global::LicenseService.numberOfInstances = value;
		}
	}

	public static global::EvaluationType Evaluation_Type
	{
		get
		{
			return global::LicenseService.evaluationType;
		}
		set
		{
			global::LicenseService.evaluationType = value;
		}
	}

	public static byte[] License
	{
		get
		{
			return global::LicenseService.license;
		}
		set
		{
			global::LicenseService.license = value;
		}
	}

	public static global::System.DateTime Expiration_Date
	{
		get
		{
			return global::LicenseService.expirationDate;
		}
		set
		{
			global::LicenseService.expirationDate = value;
		}
	}

	public static global::System.Collections.SortedList KeyValueList
	{
		get
		{
			return global::LicenseService.keyValueList;
		}
		set
		{
			global::LicenseService.keyValueList = value;
		}
	}
}

namespace BRIRITOR.License.LicenseManagerPAY
{
	/// <summary>
	/// RunInstaller(true) marks this class for installer tools that scan the assembly for
	/// installers to run.
	/// </summary>
	[global::System.ComponentModel.RunInstaller(true)]
	public class LicenseManagerInstaller : global::BRIRITOR.License.LicenseManager.LicenseManagerInstaller
	{
		private global::System.ComponentModel.IContainer components;

		public LicenseManagerInstaller()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Only disposes the container when called with disposing true and after
		/// InitializeComponent has created it. Base cleanup then always runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			bool flag = disposing && this.components != null;
			if (flag)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
		}
	}
}

namespace BRIRITOR.License.LicenseManagerPAY
{
	/// <summary>
	/// ProgId and Guid fix the name and class ID under which COM clients find this class.
	/// ClassInterfaceType.None means no class interface is generated, so COM sees only interfaces
	/// the class implements.
	/// </summary>
	[global::System.Runtime.InteropServices.ProgId("BRIRITOR.License.LicenseManagerPAY.Lock")]
	[global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
	[global::System.Runtime.InteropServices.Guid("50A9DFE9-542C-499e-B6A7-C2D0000DFF1E")]
	public class Lock : global::BRIRITOR.License.LicenseManager.Lock
	{
	}
}

/// <summary>
/// Trial_Days is the first member and so the default value. It is also the initial value of the
/// evaluationType field.
/// </summary>
public enum EvaluationType
{
	Trial_Days,
	Runtime_Minutes
}
#pragma warning restore 108, 114, 219, 162
