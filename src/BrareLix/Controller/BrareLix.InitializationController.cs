/*
 * Tracks whether a controller is initialized and raises OnInit, passing itself, when IsInitialized
 * changes from false to true. Setting true again raises nothing, and setting false rearms the
 * event. Dispose removes every subscriber.
 */
using System;

namespace BrareLix.Controller
{
	public class InitializationControllerListener : IDisposable
	{
		public event Action<InitializationControllerListener>	OnInit
		{
			add { OnInit_Internal += value; }
			remove { OnInit_Internal -= value; }
		}
		
		private Action<InitializationControllerListener>	OnInit_Internal;
		private bool										_isInit;

		public bool 										IsInitialized
		{
			get { return _isInit; }
			set
			{
				if (value && !_isInit)
				{
					_isInit = value;
					if (OnInit_Internal != null)
						OnInit_Internal(this);
				}
				else
					_isInit = value;
				
			}
		}

		public InitializationControllerListener()
		{
			_isInit = false;
		}

		public virtual void Dispose()
		{ 
			OnInit_Internal = null;
		}
	}
}
