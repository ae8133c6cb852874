using System;
using System.ComponentModel;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// A named, bindable value read through a getter and written through a setter.
    /// </summary>
    public class ItemPropertyModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Func<object> getter;
        private readonly Action<object> setter;

        public ItemPropertyModel(string name, Func<object> getter, Action<object> setter)
        {
            Name = name;
            this.getter = getter;
            this.setter = setter;
        }

        public string Name { get; }

        public object Value
        {
            get => getter();
            set => setter(value);
        }

        /// <summary>
        /// Tells bound views to read Value again, after the underlying value changed.
        /// </summary>
        public void NotifyValueChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
}
