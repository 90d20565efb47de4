using System;
using System.Windows;

namespace ConfigurationManager.Services
{
	/// <summary>
	/// Support UI thread
	/// </summary>
	public static class DispatcherService
	{
		/// <summary>
		/// Gets a value indicating whether the <see cref="Dispatcher"/> associated with this thread is the UI thread.
		/// </summary>
		public static bool IsUIThread
		{
			get
			{
				// Needs Application.Current, so this cannot be used before the WPF application
				// exists.
				return Application.Current.Dispatcher.CheckAccess();
			}
		}

		/// <summary>
		/// Invokes the specified delegate.
		/// </summary>
		/// <param name="method">The delegate to invoke.</param>
		/// <param name="args">The arguments to pass to the delegate.</param>
		public static void Invoke(Delegate method, params object[] args)
		{
			// Any exception, including one thrown by the delegate itself, is swallowed here.
			try
			{
				if (IsUIThread)
				{
					method.DynamicInvoke(args);
				}
				else
				{
					Application.Current.Dispatcher.Invoke(method, args);
				}
			}
			catch
			{
			}
		}
	}
}
