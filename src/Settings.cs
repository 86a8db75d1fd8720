namespace DorteLor
{
  using System;
  using Plugin.Settings.Abstractions;
  using Plugin.Settings;

  /// <summary>
  /// This is the Settings static class that can be used in your Core solution or in any
  /// of your client applications. All settings are laid out the same exact way with getters
  /// and setters. 
  /// </summary>
  public static class Settings
  {
    /// <summary>
    /// Renaming any of these keys makes values already saved under the old name unreachable.
    /// </summary>
    private const string ServerKey = "server_key";
    /// <summary>
    /// An empty string is what the getters return while a key has never been written.
    /// </summary>
    private static readonly string ServerDefault = string.Empty;
    #region Setting Constants

    private const string LocalCredentialsKey = "localcredentials_key"; 
    private static readonly string LocalCredentialsDefault = string.Empty;

    private const string SelectedEnvironmentKey = "selectedenvironment_key";
    private static readonly string SelectedEnvironmentDefault = string.Empty;

    private const string UsedWebPortalKey = "usedwebportal_key";
    private static readonly string UsedWebPortalDefault = string.Empty;

    #endregion


    /// <summary>
    /// Values go to the platform's persistent settings store, so they survive app restarts.
    /// </summary>
    private static ISettings AppSettings
    {
      get
      {
        return CrossSettings.Current;
      }
    }

    #region Property LastUsedServer with Constants
    /// <summary>
    /// Last Server Input
    /// </summary>
    public static string LastUsedServer
    {
      get
      {
        return AppSettings.GetValueOrDefault(ServerKey, ServerDefault);
      }
      set
      {
        AppSettings.AddOrUpdateValue(ServerKey, value);
      }
    }

    public static string Credentials
    {
      get
      {
        return AppSettings.GetValueOrDefault(LocalCredentialsKey, LocalCredentialsDefault);
      }
      set
      {
        AppSettings.AddOrUpdateValue(LocalCredentialsKey, value);
      }
    }

    /// <summary>
    /// This holds the URL prefix that MainPage cuts before "/tcmportal", not the full environment
    /// URL.
    /// </summary>
    public static string Environment
    {
      get
      {
        return AppSettings.GetValueOrDefault(SelectedEnvironmentKey, SelectedEnvironmentDefault);
      }
      set
      {
        AppSettings.AddOrUpdateValue(SelectedEnvironmentKey, value);
      }
    }

    /// <summary>
    /// This stays empty until the first portal check in MainPage has completed.
    /// </summary>
    public static string UseWebPortal
    {
      get
      {
        return AppSettings.GetValueOrDefault(UsedWebPortalKey, UsedWebPortalDefault);
      }
      set
      {
        AppSettings.AddOrUpdateValue(UsedWebPortalKey, value);
      }
    }

    #endregion
  }
}
