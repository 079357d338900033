/*
 * Holds one linearization entry as three strings (original point, ASTM value, raw value) and
 * notifies listeners through INotifyPropertyChanged whenever a setter actually changes one of
 * them.
 */
using System.ComponentModel;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    public class LinearizationPoint : INotifyPropertyChanged
    {
        private string _point;
        private string _astmValue;
        private string _rawIdValue;

        /// <summary>
        /// The original point which was used to create this linearized value.
        /// </summary>
        public string Point
        {
            get
            {
                return _point;
            }
            set
            {
                // String equality is ordinal, so assigning identical text again, or null over
                // null, returns early and raises no event.
                if (_point == value) return;

                _point = value;
                // This literal must stay in step with the property name, whereas the other setters
                // derive theirs with nameof.
                RaisePropertyChanged("Point");
            }
        }

        /// <summary>
        /// ASTM Value of the measured density.
        /// </summary>
        public string AstmValue
        {
            get
            {
                return _astmValue;
            }
            set
            {
                if (_astmValue == value) return;

                _astmValue = value;
                RaisePropertyChanged(nameof(AstmValue));
            }
        }

        /// <summary>
        /// The raw value of the measured density.
        /// </summary>
        public string RawIdValue
        {
            get
            {
                return _rawIdValue;
            }
            set
            {
                if (_rawIdValue == value) return;

                _rawIdValue = value;
                RaisePropertyChanged(nameof(RawIdValue));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propName)
        {
            // The local copy means the subscriber list is read once, so the null check and the
            // invocation see the same delegate.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
