/*
 * Keeps one lazily created static instance per type argument T: Instance builds it with new T() on
 * first access or after Free. Free resets IsInitialized, disposes the instance and clears it, so
 * the next access creates a fresh T.
 */
using System;

namespace BrareLix.Controller
{
	public class Singleton<T> : IDisposable where T : class, IDisposable, new()
	{
		protected static T 			mInstance;
		protected static bool		mIsInitialized = false;
		
		public static bool			IsInitialized
		{
			get { return mIsInitialized; }
			protected set { mIsInitialized = value; }
		}
		public static T				Instance
		{
			get
			{
				if (mInstance == null)
					Instanciate();

				return mInstance;
			}
		}

		public static void Instanciate()
		{
			mInstance = new T();
		}

		public static void Free()
		{
			mIsInitialized = false;
			if (mInstance != null)
				mInstance.Dispose();
			mInstance = default(T);
		}

		public virtual void Dispose()
		{}
	}
}
