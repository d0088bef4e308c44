/*
 * Thin wrappers over the application's isolated storage settings, with the key names held in the
 * fields here. Set adds a value or overwrites the existing one.
 */
using System;
using System.IO.IsolatedStorage;

namespace SuperShootEmUp.Components
{
  public static class StorageHandler
  {
    public static string MusicEnabledName = "MusicEnabled";
    public static string SfxEnabledName = "SfxEnabled";
    public static string FirstPlay = "FirstPlay";
    public static string InstanceIDName = "InstanceID";

    public static void Set(string name, object value)
    {
      if (IsolatedStorageSettings.ApplicationSettings.Contains(name))
      {
        IsolatedStorageSettings.ApplicationSettings[name] = value;
      }
      else
      {
        IsolatedStorageSettings.ApplicationSettings.Add(name, value);
      }
    }

    public static object Get(string name)
    {
      // A missing key and a stored null both come back as null.
      return IsolatedStorageSettings.ApplicationSettings.Contains(name) ? IsolatedStorageSettings.ApplicationSettings[name] : null;
    }
  }
}
