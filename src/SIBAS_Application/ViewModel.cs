/*
 * Keeps the main window's state as bindable properties: the project file name and path, the loaded
 * JSON text, labels, enable flags for the project and zone commands, and the loaded stimuli,
 * reactions and semantic zones. Every public property notifies through SetField, and two setters
 * add behaviour: choosing a zone selects its stimulus, and selecting a stimulus whose reaction
 * list is empty fills that list from Reactions. Reactions therefore has to be assigned before
 * stimuli are selected, or their reactions will not show.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SIBAS_Application.Entities;

namespace SIBAS_Application
{
    /// <summary>
    /// State of the main window, bound by MainWindow.xaml.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        private string _mainWindowTitle;
        /// <summary>
        /// Default file name shown until a project is named; the full path starts as null.
        /// </summary>
        private string _projectName = @"NewProject.json";
        private string _projectNameFullPath;
        private string _loadedJson;
        private string _labelStimulusReactionCombo;
        private string _labelStimulusReactionTable;
        private bool _isProjectLoaded;
        private bool _newProjectIsEnabled;
        private bool _openProjectIsEnabled;
        private bool _saveProjectIsEnabled;
        private bool _saveAsProjectIsEnabled;
        private bool _newSzIsEnabled;
        private bool _addSzIsEnabled;
        private bool _deleteSzIsEnabled;
        private DbDescription _dbDescription;
        private ObservableCollection<Stimulus> _stimulusAndReactions;
        private ObservableCollection<Reaction> _reactions;
        private Stimulus _selectedStimulus;
        /// <summary>
        /// Only the zone list starts as an empty collection; the other collections stay null until
        /// assigned.
        /// </summary>
        private ObservableCollection<SemanticZone> _semanticZones = new ObservableCollection<SemanticZone>();
        private SemanticZone _selectedSemanticZone;
        private SemanticZone _currentSemanticZone;

        public string MainWindowTitle { get => _mainWindowTitle; set => SetField(ref _mainWindowTitle, value); }
        public string ProjectName { get => _projectName; set => SetField(ref _projectName, value); }
        public string ProjectNameFullPath { get => _projectNameFullPath; set => SetField(ref _projectNameFullPath, value); }
        public string LoadedJson { get => _loadedJson; set => SetField(ref _loadedJson, value); }
        public string LabelStimulusReactionCombo { get => _labelStimulusReactionCombo; set => SetField(ref _labelStimulusReactionCombo, value); }
        public string LabelStimulusReactionTable { get => _labelStimulusReactionTable; set => SetField(ref _labelStimulusReactionTable, value); }
        public bool IsProjectLoaded { get => _isProjectLoaded; set => SetField(ref _isProjectLoaded, value); }
        public bool NewProjectIsEnabled { get => _newProjectIsEnabled; set => SetField(ref _newProjectIsEnabled, value); }
        public bool OpenProjectIsEnabled { get => _openProjectIsEnabled; set => SetField(ref _openProjectIsEnabled, value); }
        public bool SaveProjectIsEnabled { get => _saveProjectIsEnabled; set => SetField(ref _saveProjectIsEnabled, value); }
        public bool SaveAsProjectIsEnabled { get => _saveAsProjectIsEnabled; set => SetField(ref _saveAsProjectIsEnabled, value); }
        public bool NewSzIsEnabled { get => _newSzIsEnabled; set => SetField(ref _newSzIsEnabled, value); }
        public bool AddSzIsEnabled { get => _addSzIsEnabled; set => SetField(ref _addSzIsEnabled, value); }
        public bool DeleteSzIsEnabled { get => _deleteSzIsEnabled; set => SetField(ref _deleteSzIsEnabled, value); }
        public DbDescription DbDescription { get => _dbDescription; set => SetField(ref _dbDescription, value); }
        public ObservableCollection<Stimulus> StimulusAndReactions { get => _stimulusAndReactions; set => SetField(ref _stimulusAndReactions, value); }
        /// <summary>
        /// Source for filling a selected stimulus's reactions; replacing it does not refill stimuli
        /// already filled.
        /// </summary>
        public ObservableCollection<Reaction> Reactions { get => _reactions; set => SetField(ref _reactions, value); }
        public ObservableCollection<SemanticZone> SemanticZones { get => _semanticZones; set => SetField(ref _semanticZones, value); }
        public SemanticZone CurrentSemanticZone { get => _currentSemanticZone; set => SetField(ref _currentSemanticZone, value); }

        /// <summary>
        /// Selected stimulus; its empty reactions are filled from <see cref="Reactions"/>.
        /// </summary>
        public Stimulus SelectedStimulus
        {
            get => _selectedStimulus;
            set
            {
                // Fills only a non-null but empty list, and only once Reactions is set; a null
                // list stays null. Each reaction needs a non-null Stimulus, because matching is by
                // name. Example: a stimulus with no reactions, while Reactions holds three whose
                // stimulus name equals its own, gets a new list of those three. The stimulus
                // object itself keeps that list, so selecting it again finds Count 3 and does not
                // filter again.
                if (value?.Reactions?.Count == 0 && Reactions != null)
                    value.Reactions = new ObservableCollection<Reaction>(Reactions.Where(r => r.Stimulus.Name == value.Name));
                // Stored and announced after the fill, so bound views read the filled list.
                SetField(ref _selectedStimulus, value);
            }
        }

        /// <summary>
        /// Selected zone from the list; its stimulus becomes the selected stimulus.
        /// </summary>
        public SemanticZone SelectedSemanticZone
        {
            get => _selectedSemanticZone;
            set
            {
                // The zone is announced first; setting SelectedStimulus then raises its own
                // change. Clearing the selection, or choosing a zone without a stimulus, leaves
                // the selected stimulus as it was.
                SetField(ref _selectedSemanticZone, value);
                if (value?.Stimulus != null)
                    SelectedStimulus = value.Stimulus;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
