/*
 * Holds one semantic zone for a stimulus as a bindable object. It has four reaction collections
 * split into kernel and periphery, with the _Sz pair kept apart from the other two, and kernel and
 * periphery figures as absolute and percent values. Only Name and the four figures notify
 * listeners when set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SIBAS_Application.Entities
{
    /// <summary>
    /// Named semantic zone of a stimulus: its reactions not yet chosen (kernel and periphery),
    /// the chosen ones (with the suffix _Sz) and their figures.
    /// </summary>
    public class SemanticZone : INotifyPropertyChanged
    {
        private string _name;
        private double _kernelAbs;
        private double _kernelPercent;
        private double _peripheryAbs;
        private double _peripheryPercent;

        public string Name { get => _name; set => SetField(ref _name, value); }
        public DbDescription DbDescription { get; set; }
        public Stimulus Stimulus { get; set; }
        /// <summary>
        /// Replacing any of these collections, or DbDescription or Stimulus, raises no
        /// PropertyChanged. Bound views see only adds and removes inside the collection already
        /// assigned.
        /// </summary>
        public ObservableCollection<Reaction> ReactionsKernel { get; set; }
        public ObservableCollection<Reaction> ReactionsPeriphery { get; set; }
        public ObservableCollection<Reaction> ReactionsKernel_Sz { get; set; }
        public ObservableCollection<Reaction> ReactionsPeriphery_Sz { get; set; }
        public double KernelAbs { get => _kernelAbs; set => SetField(ref _kernelAbs, value); }
        public double KernelPercent { get => _kernelPercent; set => SetField(ref _kernelPercent, value); }
        public double PeripheryAbs { get => _peripheryAbs; set => SetField(ref _peripheryAbs, value); }
        public double PeripheryPercent { get => _peripheryPercent; set => SetField(ref _peripheryPercent, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged; CallerMemberName fills
        /// in the calling property's name.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
