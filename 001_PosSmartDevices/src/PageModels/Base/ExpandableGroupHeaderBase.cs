/*
 * Header for a group in a grouped list: the header is itself the collection of its items, and it
 * adds an Expanded flag, a matching state icon and a tap event. Views call RaiseOnHeaderTapped,
 * and whatever handles OnHeaderTapped decides whether to change Expanded. The class declares its
 * own PropertyChanged event with `new`, and the header's property notifications are raised on that
 * event.
 */
using PosSmartDevices.MarkupExtensions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.Base
{
    public class ExpandableGroupHeaderBase<TEntity> : ObservableCollection<TEntity>, INotifyPropertyChanged
    {
        private bool _expanded;
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged(nameof(Expanded));
                    // StateIcon is computed from Expanded, so it is announced as well, letting a
                    // bound image refresh.
                    OnPropertyChanged(nameof(StateIcon));
                }

            }
        }
        public ImageSource StateIcon
        {
            // The image source is resolved again on every read from the file name for the current
            // state.
            get => Expanded ? ImageResourceExtension.GetImageSource("collapsed_blue.png")
                            : ImageResourceExtension.GetImageSource("expanded_blue.png");
        }
        /// <summary>
        /// Both events start with an empty delegate, so raising them never needs a null check.
        /// </summary>
        public event Action<ExpandableGroupHeaderBase<TEntity>> OnHeaderTapped = delegate { };

        public new event PropertyChangedEventHandler PropertyChanged = delegate { };

        public void RaiseOnHeaderTapped() => OnHeaderTapped(this);
        protected virtual void SetProperty<T>(ref T member, T val, bool raisePropertyChangedAlways = false, [CallerMemberName]string propertyName = null)
        {
            // Unless forced, an equal value leaves the field untouched and raises nothing.
            if (!raisePropertyChangedAlways && Equals(member, val)) return;
            member = val;
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
