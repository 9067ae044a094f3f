using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Infrastructure.Mvvm.Observable
{
    /// <summary>
    /// Base of the bindable models: raises PropertyChanged and writes each change to the debug
    /// log (<see cref="DumpChangedProperty"/>).
    /// </summary>
    [Serializable]
    public abstract class BindableBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the stored one.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            DumpChangedProperty(propertyName);
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression.ExtractPropertyName());
        }

        /// <summary>
        /// Raises PropertyChanged for every public property, so bound views read the whole state.
        /// </summary>
        public void RaiseAllPropertyChanged()
        {
            foreach (var info in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(info => info.CanRead && info.GetIndexParameters().Length == 0))
            {
                OnPropertyChanged(info.Name);
            }
        }

        /// <summary>
        /// Writes the new value of a changed property to the debug log, unless the property is
        /// marked [DebugShow(IsHidden = true)].
        /// </summary>
        protected virtual void DumpChangedProperty(string propertyName)
        {
            if (!Log.IsDebugEnabled || string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            try
            {
                var info = GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (info == null || !info.CanRead || info.GetIndexParameters().Length > 0)
                {
                    return;
                }
                var show = info.GetCustomAttributes(typeof(DebugShowAttribute), true).OfType<DebugShowAttribute>().FirstOrDefault();
                if (show != null && show.IsHidden)
                {
                    return;
                }
                Log.D(string.Format("{0}.{1} = {2}", GetType().Name, propertyName, info.GetValue(this, null)));
            }
            catch (Exception ex)
            {
                Log.D(ex);
            }
        }
    }
}
