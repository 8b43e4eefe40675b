/*
 * Wraps one value so that bindings are told on every set of Value, even when the new value is
 * equal, and converts implicitly to T.
 */
using Xamarin.CommunityToolkit.ObjectModel;

namespace RensaNor.App.UI

{
    public class Observable<T> : ObservableObject
    {
        private T _Value;
        public T Value
        {
            get => _Value;
            set { _Value = value; OnPropertyChanged(nameof(Value)); }
        }

        /// <summary>
        /// this constructor is required for dynamic instatiation 
        /// </summary>
        public Observable() {}
        public Observable (T v) { Value = v;}

        /// <summary>
        /// A null wrapper makes this conversion throw.
        /// </summary>
        public static implicit operator T(Observable<T> v) => v.Value;
    }
}
