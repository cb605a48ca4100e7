/*
 * Holds the license state for one product key and exposes it through COM-visible properties. Each
 * constructor first runs the parameterless one, which fills the fields with values read from
 * NumericConstants and then calls Initialize to reset the license data unless IsInitialized is
 * set. Setting Key2 stores the stripped key, clears the cached validation state and Errors, and
 * then runs Verify. Verify runs TryValidate only while ValidationStateValue is zero and caches the
 * outcome there. The rank and flag getters call Verify before reading their fields. Public members
 * report any failure through ErrorReporter and then rethrow it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Licensing
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[Guid("D5C6A29A-0399-46ad-880C-33F3A8A5B19F")]
	internal partial class PostClient
	{
		/// <summary>
		/// The chained parameterless constructor runs first, so the defaults and Initialize are
		/// already in place when Serial is assigned.
		/// </summary>
		public PostClient(string productKey) : this()
		{
			this.Serial = productKey;
		}
		/// <summary>
		/// The chain assigns Serial before Key2, so the Key2 setter's Verify call already sees the
		/// product key.
		/// </summary>
		public PostClient(string key, string productKey) : this(productKey)
		{
			this.Key2 = key;
		}
		public PostClient(ReadMode kind, string productKey) : this(kind, string.Empty, productKey)
		{
		}
		/// <summary>
		/// Stores kind in ErrorTable and routes text to UserName, Edition or CompanyName, whichever
		/// constant kind matches. If none matches, text is dropped. The two-argument overload
		/// passes an empty string.
		/// </summary>
		public PostClient(ReadMode kind, string text, string productKey) : this()
		{
			this.ErrorTable = kind;
			if ((int)kind == NumericConstants.ReadInt32(11431))
			{
				this.UserName = text;
			}
			if ((int)kind == NumericConstants.ReadInt32(11435))
			{
				this.Edition = text;
			}
			if ((int)kind == NumericConstants.ReadInt32(11439))
			{
				this.CompanyName = text;
			}
			this.Serial = productKey;
		}
		public PostClient()
		{
			this.Key = null;
			this.LicenseSourceValue = (LogFlags)NumericConstants.ReadInt32(11443);
			this.ExtendedState = (CacheFlags)NumericConstants.ReadInt32(11447);
			// IsInitialized is assigned before Initialize runs, so this value decides whether
			// Initialize resets anything.
			this.IsInitialized = NumericConstants.ReadInt32(11451) != 0;
			this.licenseLoaded = NumericConstants.ReadInt32(11455) != 0;
			this.Errors = new Hashtable();
			this.ActivationKey = null;
			this.signed = NumericConstants.ReadInt32(11459) != 0;
			this.Licensor = (ResourceFlags)NumericConstants.ReadInt32(11463);
			this.Kind = (ReadMode)NumericConstants.ReadInt32(11467);
			this.Company = string.Empty;
			this.Email = string.Empty;
			this.Contact = string.Empty;
			this.ProductKey = string.Empty;
			this.cachedInfo = (LoadPhase)NumericConstants.ReadInt32(11471);
			this.Notes = string.Empty;
			this.Generation = NumericConstants.ReadInt32(11475);
			this.ErrorKey = (TraceFlags)NumericConstants.ReadInt32(11479);
			this.ValidationStateValue = (WaitStage)NumericConstants.ReadInt32(11483);
			this.Initialize();
			this.Endpoint = string.Empty;
		}
		/// <summary>
		/// Returns at once when IsInitialized is true. Otherwise it resets the license data. The
		/// method does not set IsInitialized itself, so each call repeats the reset.
		/// </summary>
		internal void Initialize()
		{
			byte[] bytes = null;
			try
			{
				if (this.IsInitialized)
				{
					return;
				}
				this.Provider = (ProcessFlags)NumericConstants.ReadInt32(6439);
				this.Payload2 = null;
				// BaseDate starts at the earliest date, and ExpiresAt and lastCheck start at the
				// latest, so no expiry applies until real data is loaded.
				this.BaseDate = DateTime.MinValue;
				this.ExpiresAt = DateTime.MaxValue;
				this.lastCheck = DateTime.MaxValue;
				bytes = null;
				this.Checksum = null;
				this.Nonce = bytes;
				this.ProductName = string.Empty;
				this.MinimumValue = (short)NumericConstants.ReadInt32(6443);
				this.EndOffset = (short)NumericConstants.ReadInt32(6447);
				this.StartDay = (short)NumericConstants.ReadInt32(6451);
				this.EndDay = (short)NumericConstants.ReadInt32(6455);
				this.MajorRank = (short)NumericConstants.ReadInt32(6459);
				this.MinorRank = (short)NumericConstants.ReadInt32(6463);
				this.LevelValue = (short)NumericConstants.ReadInt32(6467);
				this.rankValue = (short)NumericConstants.ReadInt32(6471);
				this.State = (AccessFlags)(uint)NumericConstants.ReadInt32(6475);
				this.LicenseSourceValue = (LogFlags)NumericConstants.ReadInt32(6479);
				this.ExtendedState = (CacheFlags)NumericConstants.ReadInt32(6483);
				this.Key = null;
				this.Signature2 = null;
				this.TrialSpan = default(TimeSpan);
				this.Generation = NumericConstants.ReadInt32(6487);
				this.ProviderAssemblyName = null;
			}
			catch(Exception ex)
			{
				// Reports the failure with this instance attached, then rethrows with the original
				// stack.
				ErrorReporter.LogSetFailure(ex, this, bytes);
				throw;
			}
		}
		private const string LicensePropertyError = "Setting a license property is not allowed.";
		internal const int FormatVersion = 37;
		internal string EventNameSuffix;
		internal string Endpoint;
		internal byte[] Signature;
		internal byte[] Key;
		internal AccessFlags State;
		internal LogFlags LicenseSourceValue;
		internal CacheFlags ExtendedState;
		/// <summary>
		/// Zero means not yet validated. Verify runs TryValidate only in that state and otherwise
		/// returns the cached outcome.
		/// </summary>
		internal WaitStage ValidationStateValue;
		internal bool IsInitialized;
		internal short rankValue;
		internal short MajorRank;
		internal short MinorRank;
		internal short LevelValue;
		internal short MinimumValue;
		internal short EndOffset;
		internal short StartDay;
		internal short EndDay;
		internal byte[] Payload2;
		internal ProcessFlags Provider;
		internal DateTime BaseDate;
		internal DateTime ExpiresAt;
		internal TimeSpan TrialSpan;
		internal string ProductName;
		internal byte[] Nonce;
		private bool licenseLoaded;
		/// <summary>
		/// Maps TraceFlags keys to Exception objects. Verify stores validation messages and caught
		/// exceptions here, and Key2 and Reset clear it.
		/// </summary>
		internal Hashtable Errors;
		/// <summary>
		/// Filled once by the static constructor.
		/// </summary>
		private static byte[] keyMaterial;
		internal static int Salt;
		private EventHandler refreshRequested;
		private CallbackTimer eventTimer;
		private EventHandler stopRequested;
		private CallbackTimer secondaryTimer;
		private NamedWaitHandle namedEvent;
		internal TraceFlags ErrorKey;
		private UsageTracker activeSource;
		private KeyLoader loader;
		internal string ActivationKey;
		private bool signed;
		private byte[] decodedBytes;
		internal string Payload;
		internal ResourceFlags Licensor;
		internal AssemblyName ProviderAssemblyName;
		internal Assembly ProviderAssembly;
		internal ReadMode Kind;
		internal string Company;
		internal string Email;
		internal string Contact;
		internal string ProductKey;
		private LoadPhase cachedInfo;
		internal string CachedKey;
		internal string Notes;
		internal string Signature2;
		private CompletedHandler cipher;
		internal int Generation;
		private ManualResetEvent readyEvent;
		private Thread worker;
		private DateTime lastCheck;
		private EventHandler workerDone;
		private ManualResetEvent stopEvent;
		private Thread monitor;
		internal byte[] Checksum;
		/// <summary>
		/// Plain wrapper over Endpoint. Unlike the rank getters, it does not call Verify.
		/// </summary>
		public string Description
		{
			get
			{
				string endpoint;
				try
				{
					endpoint = this.Endpoint;
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
				return endpoint;
			}
			set
			{
				try
				{
					this.Endpoint = value;
				}
				catch (Exception ex)
				{
					ErrorReporter.LogSetFailure(ex, this, value);
					throw;
				}
			}
		}
		public string Key2
		{
			// Returns EventNameSuffix, which holds the stripped form of the key rather than the
			// text as passed in.
			get
			{
				string eventNameSuffix;
				try
				{
					eventNameSuffix = this.EventNameSuffix;
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
				return eventNameSuffix;
			}
			set
			{
				try
				{
					// The exception thrown here is caught below, reported with the rejected value,
					// and rethrown.
					if (this.ContainsInvalidChars(value))
					{
						throw new Exception(StringTable.ReadString(5327));
					}
					this.EventNameSuffix = StringUtilities.StripIgnoredChars(value);
					// Clears the cached key, validation state, source, loader and errors, so the
					// Verify call below judges only the new key. Whether it actually reruns
					// TryValidate depends on the value assigned to ValidationStateValue here.
					this.CachedKey = null;
					this.ErrorKey = (TraceFlags)NumericConstants.ReadInt32(6491);
					this.ValidationStateValue = (WaitStage)NumericConstants.ReadInt32(6495);
					this.activeSource = null;
					this.loader = null;
					this.ResetInternalState();
					this.Errors.Clear();
					// If the new key does not verify, Initialize resets the license data (unless
					// IsInitialized is set).
					if (!this.Verify())
					{
						this.Initialize();
					}
				}
				catch (Exception ex)
				{
					ErrorReporter.LogSetFailure(ex, this, value);
					throw;
				}
			}
		}
		/// <summary>
		/// Clears the same cached state as the Key2 setter but keeps the key and does not verify.
		/// Validation happens on the next call that uses Verify.
		/// </summary>
		public void Reset()
		{
			try
			{
				this.ResetInternalState();
				this.CachedKey = null;
				this.ErrorKey = (TraceFlags)NumericConstants.ReadInt32(6499);
				this.ValidationStateValue = (WaitStage)NumericConstants.ReadInt32(6503);
				this.activeSource = null;
				this.loader = null;
				this.Errors.Clear();
			}
			catch (Exception ex)
			{
				ErrorReporter.LogGetFailure(ex, this);
				throw;
			}
		}
		public bool CheckLicense()
		{
			bool verified;
			try
			{
				verified = this.Verify();
			}
			catch (Exception ex)
			{
				ErrorReporter.LogGetFailure(ex, this);
				throw;
			}
			return verified;
		}
		/// <summary>
		/// Returns true only when the cached state equals the success constant. Exceptions from
		/// TryValidate are not thrown to the caller: they set a failure state and are recorded in
		/// Errors.
		/// </summary>
		internal bool Verify()
		{
			string message = default(string);
			Exception value = default(Exception);
			try
			{
				if ((int)this.ValidationStateValue == 0)
				{
					try
					{
						message = null;
						// A true result from TryValidate selects one state constant and false
						// selects the other. Either way the state is no longer zero, so later
						// calls reuse it.
						this.ValidationStateValue = (WaitStage)(this.TryValidate(ref message) ? NumericConstants.ReadInt32(6511) : NumericConstants.ReadInt32(6507));
						// Null or empty messages add nothing to Errors.
						if (message != null && message.Length != 0)
						{
							this.Errors[(TraceFlags)NumericConstants.ReadInt32(6515)] = new Exception(message);
						}
					}
					catch (Exception ex)
					{
						value = ex;
						this.ValidationStateValue = (WaitStage)NumericConstants.ReadInt32(6519);
						this.Errors[(TraceFlags)NumericConstants.ReadInt32(6523)] = value;
					}
				}
				return (int)this.ValidationStateValue == NumericConstants.ReadInt32(6527);
			}
			catch (Exception ex)
			{
				ErrorReporter.LogBlockCopyFailure(ex, this, message, value);
				throw;
			}
		}
		public short Tier
		{
			get
			{
				try
				{
					// The Verify result is ignored. The call only makes sure validation has run,
					// and rankValue is returned whether or not it passed.
					bool flag = this.Verify();
					return this.rankValue;
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
			}
			set
			{
				try
				{
					// Setting requires IsInitialized. Otherwise it throws, and the exception is
					// reported and rethrown.
					if (!this.IsInitialized)
					{
						throw new InvalidOperationException(StringTable.ReadString(5515));
					}
					this.rankValue = value;
					// A value above the threshold constant ORs a bit into State. Any other value
					// masks State with a second constant.
					if (this.rankValue > NumericConstants.ReadInt32(6531))
					{
						this.State = (AccessFlags)((uint)this.State | (uint)NumericConstants.ReadInt32(6539));
					}
					else
					{
						this.State = (AccessFlags)((uint)this.State & (uint)NumericConstants.ReadInt32(6535));
					}
				}
				catch (Exception ex)
				{
					ErrorReporter.LogSetFailure(ex, this, value);
					throw;
				}
			}
		}
		public bool IsActive2
		{
			get
			{
				bool result;
				try
				{
					bool flag = this.Verify();
					// The 1 or 0 from the masked comparison is compared again with a further
					// constant, so which bit pattern yields true depends on that constant.
					result = ((((int)this.State & NumericConstants.ReadInt32(6543)) == NumericConstants.ReadInt32(6547) ? 1 : 0) == NumericConstants.ReadInt32(6551));
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
				return result;
			}
		}
		public short Level
		{
			get
			{
				try
				{
					bool flag = this.Verify();
					return this.MajorRank;
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
			}
			set
			{
				try
				{
					if (!this.IsInitialized)
					{
						throw new InvalidOperationException(StringTable.ReadString(5515));
					}
					this.MajorRank = value;
					// The range check is exclusive at both ends. A value equal to either bound
					// takes the masking branch.
					if (this.MajorRank > NumericConstants.ReadInt32(6555) && this.MajorRank < NumericConstants.ReadInt32(6559))
					{
						this.State = (AccessFlags)((uint)this.State | (uint)NumericConstants.ReadInt32(6567));
					}
					else
					{
						this.State = (AccessFlags)((uint)this.State & (uint)NumericConstants.ReadInt32(6563));
					}
				}
				catch (Exception ex)
				{
					ErrorReporter.LogSetFailure(ex, this, value);
					throw;
				}
			}
		}
		public bool IsEnabled2
		{
			get
			{
				bool result;
				try
				{
					bool flag = this.Verify();
					result = ((((int)this.State & NumericConstants.ReadInt32(6571)) == NumericConstants.ReadInt32(6575) ? 1 : 0) == NumericConstants.ReadInt32(6579));
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
				return result;
			}
		}
		public short Score
		{
			get
			{
				try
				{
					bool flag = this.Verify();
					return this.MinorRank;
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
			}
			set
			{
				try
				{
					if (!this.IsInitialized)
					{
						throw new InvalidOperationException(StringTable.ReadString(5515));
					}
					this.MinorRank = value;
					// Same exclusive range rule as Level, applied to MinorRank with its own bounds
					// and State bits.
					if (this.MinorRank > NumericConstants.ReadInt32(6583) && this.MinorRank < NumericConstants.ReadInt32(6587))
					{
						this.State = (AccessFlags)((uint)this.State | (uint)NumericConstants.ReadInt32(6595));
					}
					else
					{
						this.State = (AccessFlags)((uint)this.State & (uint)NumericConstants.ReadInt32(6591));
					}
				}
				catch (Exception ex)
				{
					ErrorReporter.LogSetFailure(ex, this, value);
					throw;
				}
			}
		}
		public bool IsTrial
		{
			get
			{
				bool result;
				try
				{
					bool flag = this.Verify();
					result = ((((int)this.State & NumericConstants.ReadInt32(6599)) == NumericConstants.ReadInt32(6603) ? 1 : 0) == NumericConstants.ReadInt32(6607));
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
				return result;
			}
		}
		public short ElapsedDays
		{
			get
			{
				try
				{
					bool flag = this.Verify();
					// Without an eventTimer there is no start tick, so a constant is returned.
					if (this.eventTimer == null)
					{
						return (short)NumericConstants.ReadInt32(6611);
					}
					if (((int)this.State & NumericConstants.ReadInt32(6615)) == NumericConstants.ReadInt32(6619))
					{
						return (short)NumericConstants.ReadInt32(6627);
					}
					// The tick difference is taken in int before widening, so a wrap of
					// Environment.TickCount still gives the right elapsed milliseconds for spans
					// under about 24.9 days. The quotient is then cast to short.
					return (short)((long)(Environment.TickCount - this.eventTimer.StartTick) / (long)NumericConstants.ReadInt32(6623));
				}
				catch (Exception ex)
				{
					ErrorReporter.LogGetFailure(ex, this);
					throw;
				}
			}
		}
		public short RemainingDays
		{
			get
			{
				short result = 0;
				try
				{
					// Built from Score and ElapsedDays, so Verify runs through both getters. For
					// example, a Score of 30 and 12 elapsed give 18, while a Score of 10 and 15
					// elapsed give -5, which then falls to the floor check below.
					result = (short)(this.Score - this.ElapsedDays);
					// Any result below the floor constant is replaced by a fixed constant.
					if (result < NumericConstants.ReadInt32(6631))
					{
						result = (short)NumericConstants.ReadInt32(6635);
					}
				}
				catch (Exception ex)
				{
					ErrorReporter.LogSetFailure(ex, this, result);
					throw;
				}
				return result;
			}
		}
		/// <summary>
		/// Runs once before first use of the type. It sizes keyMaterial from one constant, fills it
		/// through CopyPrefixedBytes, and reads Salt.
		/// </summary>
		static PostClient()
		{
			byte[] array = new byte[NumericConstants.ReadInt32(11487)];
			NumericConstants.CopyPrefixedBytes(array, 11491);
			PostClient.keyMaterial = array;
			PostClient.Salt = NumericConstants.ReadInt32(11500);
		}
	}
}
