/*
 * Holds one Office application COM object behind IDisposable so that a using block releases it:
 * Instance is readable until disposal and throws ObjectDisposedException afterwards. Dispose(true)
 * can call the application's Quit method through late-bound reflection, then forces the COM
 * reference count to zero with Marshal.FinalReleaseComObject, clears the field and runs a garbage
 * collection.
 */
using System;
using System.Runtime.InteropServices;

namespace caltevia.Common.Core
{
  /// <summary>
  /// Wrapper class for Office application objects.
  ///
  /// Example: using (var wspApp = new OfficeAppInstanceWrapper Word.Application() { TryQuitOnDispose = true; }) { /* do sth */ }
  /// </summary>
  /// <typeparam name="T">Office Application object</typeparam>
  public class OfficeAppInstanceWrapper<T> : IDisposable where T : class
  {
    /// <summary>
    /// Wraps an Office application object.
    /// </summary>
    /// <param name="instance">The application object.</param>
    /// <param name="shouldCallQuit">False for an application the caller did not start, so that
    /// it is never quit on dispose, whatever TryQuitOnDispose says.</param>
    public OfficeAppInstanceWrapper(T instance, bool shouldCallQuit = true)
    {
      Instance = instance;
      this.shouldCallQuit = shouldCallQuit;
    }

    /// <summary>
    /// Gets an instance of the Office application object.
    /// </summary>
    public T Instance
    {
      get
      {
        if (isDisposed) {
          throw new ObjectDisposedException("Instance");
        }
        return instance;
      }
      private set { instance = value; }
    }

    /// <summary>
    /// Gets or sets whether the wrapper should try to quit the Office application on dispose.
    /// </summary>
    public bool TryQuitOnDispose { get; set; }

    /// <summary>
    /// Disposes the Office application instance wrapper.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the Office application instance wrapper.
    /// </summary>
    /// <param name="disposing">True if the wrapper should dispose here.</param>
    protected virtual void Dispose(bool disposing)
    {
      if (!isDisposed) {
        if (disposing) {
          // Quit is attempted only when both the readonly flag and TryQuitOnDispose are true; any
          // failure of the late-bound call is swallowed so the release below still happens.
          if (shouldCallQuit && TryQuitOnDispose) {
            // call Application.Quit()
            try {
              Instance.GetType().InvokeMember("Quit",
                                                System.Reflection.BindingFlags.InvokeMethod,
                                                null,
                                                Instance, null);
            } catch {
              // ignore errors
            }
          }
          // release the COM object and set it to null. Used for garbage collection
          Marshal.FinalReleaseComObject(Instance);
          Instance = null;
          // deal with the mess
          GC.Collect();
        }

        // The flag is set last, so the Instance getter used above still works during disposal; a
        // second Dispose call finds it set and does nothing.
        isDisposed = true;
      }
    }


    private T instance;
    private readonly bool shouldCallQuit;
    private bool isDisposed;
  }
}
