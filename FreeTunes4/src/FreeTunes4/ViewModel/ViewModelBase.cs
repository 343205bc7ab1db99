using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FreeTunes4.ViewModel
{
    class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// occures when one property of the auto property client is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Raises the PropertyChanged event on all subscribed delegates.
        /// </summary>
        /// <param name="propertyName">The name of the property that was set.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber leaving between the null check and the
            // call cannot cause a null call.
            PropertyChangedEventHandler pch = PropertyChanged;            

            // if there are subscribers
            if (pch != null)
            {                
                // raise the event
                pch(this, new PropertyChangedEventArgs(propertyName));                
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the variable and raises PropertyChanged, but only if the value actually changes.
        /// </summary>
        /// <typeparam name="T">The type of the property which should be set.</typeparam>
        /// <param name="storage">The variable which holds the current value.</param>
        /// <param name="value">The value the variable should be set to.</param>
        /// <param name="propertyName">Name of the property which was changed.</param>
        /// <returns>A bool value which indicates whether anything was changed or not.</returns>
        protected bool SetProperty<T>(ref T storage, T value, String propertyName)
        {
            // Default equality is used, so for reference types without an Equals override only the
            // same instance counts as unchanged and raises no event.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }
}
