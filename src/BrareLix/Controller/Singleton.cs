/*
 * Lazily creates one shared instance per type argument when Instance is first read. Free disposes
 * it, clears it and resets IsInitialized, so the next access builds a new one.
 */
using System;

namespace BrareLix.Controller {
  /// <typeparam name="T"></typeparam>
  public class Singleton<T> : IDisposable where T : class, IDisposable, new() {

    #region FIELDS

    /// <summary>
    /// Static, so each closed generic type has its own instance and its own flag.
    /// </summary>
    protected static T mInstance = null;

    #endregion

    #region MODIFIERS

    protected static bool mIsInitialized = false;
    public static bool IsInitialized {
      get { return mIsInitialized; }
      protected set { mIsInitialized = value; }
    }

    public static T Instance {
      get {
        if (mInstance == null) {
          Instanciate();
        }

        return mInstance;
      }
    }

    #endregion

    #region PUBLIC METHODS

    public static void Instanciate () {
      mInstance = new T();
    }

    public static void Free () {
      mIsInitialized = false;

      if (mInstance != null) {
        mInstance.Dispose();
      }

      mInstance = null;
    }

    #endregion

    #region Dispose Support

    public virtual void Dispose () { }

    #endregion
  }
}
