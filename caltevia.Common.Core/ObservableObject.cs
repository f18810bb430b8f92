/*
 * Gives subclasses a single way to announce property changes: RaisePropertyChanged, or
 * OnPropertyChanged which forwards to it, builds a PropertyChangedEventArgs for the given name and
 * calls every subscriber synchronously on the calling thread. VerifyPropertyName is a debug-only
 * check that a name matches a public property found through TypeDescriptor, and it throws only
 * when ThrowOnInvalidPropertyName returns true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace caltevia.Common.Core
{
  /// <summary>
  /// This is a base class for observable objects (i.e., MVVM pattern).
  /// </summary>
  public abstract class ObservableObject : INotifyPropertyChanged
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ObservableObject"/> class.
    /// </summary>
    protected ObservableObject()
    {
    }

    /// <summary>
    /// Returns whether an exception is thrown when an invalid property name
    /// is passed to the VerifyPropertyName method.
    /// The default value is false, but subclasses used by unit tests might
    /// override this property's getter to return true.
    /// </summary>
    protected virtual bool ThrowOnInvalidPropertyName
    {
      // The class never uses the private setter, so this stays false unless a subclass overrides
      // the getter.
      get;
      private set;
    }

    /// <summary>
    /// Raised when a property on this object has a new value.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <param name="propertyName">The property that has a new value.</param>
    protected void RaisePropertyChanged(string propertyName)
    {
      // take a copy to prevent thread issues
      PropertyChangedEventHandler handler = PropertyChanged;

      if (handler != null) {
        var e = new PropertyChangedEventArgs(propertyName);
        // Subscribers run one after another on this thread before the method returns; an exception
        // from one propagates to the caller and the remaining subscribers are not called.
        handler(this, e);
      }
    }

    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <param name="propertyName">The name of the property.</param>
    protected void OnPropertyChanged(string propertyName)
    {
      RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Warns the developer if this object does not have
    /// a property with the given name. This method does not exist in a
    /// Release build.
    /// </summary>
    /// <param name="propertyName">The name of the property.</param>
    [Conditional("DEBUG")]
    [DebuggerStepThrough]
    public void VerifyPropertyName(string propertyName)
    {
      // Null or empty names skip the check, since they are valid names for raising a change of all
      // properties.
      if (string.IsNullOrEmpty(propertyName)) {
        return;
      }

      // Verify that the property name matches a real,  
      // public, instance property on this object.
      PropertyDescriptor propDescriptor = TypeDescriptor.GetProperties(this)[propertyName];
      if (propDescriptor == null) {
        string msg = "Invalid property name: " + propertyName;

        // Without the flag an unknown name is ignored and the message is discarded.
        if (ThrowOnInvalidPropertyName) {
          throw new ArgumentException(msg);
        }
      }
    }
  }
}
