using System;
using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.ICA
{
    /// <summary>
    /// Data store for audio settings.
    /// This corresponds to the "LegacyAudioSettings" section of the Group Policy Object.
    /// </summary>
  public class LegacyAudioSettingsAccessors : PolicySettingsBase
  {
    /// <summary>
    /// Gets the settings object.
    /// The Initialize method must be called before first using this property.
    /// </summary>
    public static LegacyAudioSettingsAccessors Settings { get; private set; }

    /// <summary>
    /// Prepare the Settings object for use.
    /// </summary>
    public static void Initialize()
    {
      Initialize(false);
    }

    /// <summary>
    /// Prepare the Settings object for use.
    /// </summary>
    /// <param name="preload">If true, preload all values</param>
    public static void Initialize(bool preload)
    {
      // Initialization is one-shot: a second call throws instead of replacing the shared Settings
      // instance that other code may already hold.
      if (Settings != null)
        throw new System.InvalidOperationException("LegacyAudioSettingsAccessors.Initialize called repeatedly");

      Settings = new LegacyAudioSettingsAccessors();

      if (preload)
      {
        // Preloading is expressed only by switching this instance to cached mode before Init runs,
        // so the mode is in place when values are first loaded.
        Settings.Caching = CacheSetting.Cached;
      }

      // Init runs last so it sees the caching choice made above; the explicit-session constructors
      // likewise set their session before calling Init.
      Settings.Init();
    }

    /// <summary>
    /// Create accessors that read data for the specified session.
    /// </summary>
    /// <param name="sessionId">Numeric identifier of the desired session</param>
    public LegacyAudioSettingsAccessors(int sessionId)
    {
      ExplicitSession = sessionId;
      Init();
    }

    /// <summary>
    /// Create accessors that read data for the specified session.
    /// </summary>
    /// <param name="sessionKey">Unique identifier for the desired session</param>
    public LegacyAudioSettingsAccessors(Guid sessionKey)
    {
      ExplicitSessionKey = sessionKey;
      Init();
    }

    /// <summary>
    /// Create accessors that use particular caching and locking (intended for testing only)
    /// </summary>
    /// <param name="locking">Locking setting</param>
    /// <param name="caching">Caching setting</param>
    public LegacyAudioSettingsAccessors(LockSetting locking, CacheSetting caching)
    {
      Locking = locking;

      Caching = caching;

      Init();
    }

    /// <summary>
    /// Private so the static Initialize path is the only way to get an instance that has not had
    /// Init called.
    /// </summary>
    LegacyAudioSettingsAccessors()
    {
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "MinOutstandingBufferLimit", Default = 5)]
    public Int32 MinOutstandingBufferLimit
    {
      get { return FindSetting<Int32>("MinOutstandingBufferLimit"); }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "MaxOutstandingBufferLimit", Default = 12)]
    public Int32 MaxOutstandingBufferLimit
    {
      get { return FindSetting<Int32>("MaxOutstandingBufferLimit"); }
    }

    /// <summary>
    /// The default 0xffffffff does not fit in Int32 as a positive value; read back as Int32 it
    /// becomes -1.
    /// </summary>
    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "SndRecSleep", Default = 0xffffffff)]
    public Int32 SndRecSleep
    {
      get { return FindSetting<Int32>("SndRecSleep"); }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "FastAcknowledge", Default = false)]
    public Boolean FastAcknowledge
    {
      // Boolean settings are stored as integers, so any nonzero value reads as true, not only 1.
      get { return FindSetting<Int32>("FastAcknowledge") != 0; }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "SendSilence", Default = false)]
    public Boolean SendSilence
    {
      get { return FindSetting<Int32>("SendSilence") != 0; }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "CallbackDelta", Default = 0)]
    public Int32 CallbackDelta
    {
      get { return FindSetting<Int32>("CallbackDelta"); }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "EnableAdaptiveBuffer", Default = true)]
    public Boolean EnableAdaptiveBuffer
    {
      get { return FindSetting<Int32>("EnableAdaptiveBuffer") != 0; }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "EnablePCMGovernor", Default = true)]
    public Boolean EnablePCMGovernor
    {
      get { return FindSetting<Int32>("EnablePCMGovernor") != 0; }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "PCMOutputFormat", Default = 1)]
    public Int32 PCMOutputFormat
    {
      get { return FindSetting<Int32>("PCMOutputFormat"); }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "PCMSamplesPerSec", Default = 44100)]
    public Int32 PCMSamplesPerSec
    {
      // With the defaults of 44100 samples per second, 2 channels and 16 bits per sample, output
      // is 44100 * 2 * 2 = 176400 bytes per second.
      get { return FindSetting<Int32>("PCMSamplesPerSec"); }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "PCMChannels", Default = 2)]
    public Int32 PCMChannels
    {
      get { return FindSetting<Int32>("PCMChannels"); }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "PCMBitsPerSample", Default = 16)]
    public Int32 PCMBitsPerSample
    {
      get { return FindSetting<Int32>("PCMBitsPerSample"); }
    }

    [PolicySettingAttribute(Phase = PolicySettingsBase.Phase.Full, Path = "LegacyAudioSettings", Value = "MaxOutstandingMillisecs", Default = 2200)]
    public Int32 MaxOutstandingMillisecs
    {
      // At the default output rate, 2200 milliseconds outstanding is about 176400 * 2.2 = 388080
      // bytes.
      get { return FindSetting<Int32>("MaxOutstandingMillisecs"); }
    }
  }
}
