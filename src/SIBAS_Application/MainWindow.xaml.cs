/*
 * Drives the main window of an editor that splits the reactions of one stimulus into named
 * semantic zones and keeps those zones as a JSON project. A database file must be loaded first
 * through DbManager, which fills the shared view model with stimuli and reactions; until then
 * CreateEmptyCurrentSz does nothing, so no zone can be built. The current zone holds four reaction
 * collections: candidates and chosen reactions for the kernel (frequency above 1) and for the
 * periphery (frequency exactly 1). Buttons and double-clicks move reactions between these
 * collections, and CollectionChanged handlers rebuild the matching panel after each move. Finished
 * zones go into a list that is saved to or opened from JSON, or exported as a Word report; unsaved
 * changes are detected by comparing the serialized list with the text last loaded or saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using SIBAS_Application.Entities;
using SIBAS_Application.Database;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using Xceed.Words.NET;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.ComponentModel;
using Formatting = Newtonsoft.Json.Formatting;

namespace SIBAS_Application
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Fixed prefix of the window title; every place that changes the project name rebuilds the
        /// title as this prefix, a dash and the project name.
        /// </summary>
        private readonly string _titleMainWindowHead = "Экспертная система (приложение к СИБАС)";
        /// <summary>
        /// The only view model of the window, set as DataContext in the constructor; all handlers
        /// read and change it, so the bindings show its state. It also holds the project
        /// bookkeeping (IsProjectLoaded, LoadedJson, name and path) used by the unsaved-change
        /// checks.
        /// </summary>
        private ViewModel _viewModel = new ViewModel();
        /// <summary>
        /// InitializeComponent must build the markup before the DataContext is set, and the first
        /// title is composed from whatever project name the new view model starts with.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;
            _viewModel.MainWindowTitle = _titleMainWindowHead + " - " + _viewModel.ProjectName;
        }

        /// <summary>
        /// Starts a new, empty project. It first lets the user keep an unfinished current zone,
        /// then offers to save the zone list if it changed, and finally clears the list and resets
        /// all project bookkeeping to an unsaved "NewProject.json".
        /// </summary>
        private void NewProjectClick(object sender, RoutedEventArgs e)
        {
            // перед созданием новой семантической зоны проверим, была ли создана новая зона, если была то предлагаем сохранить
            // если ответ - нет, то не генерируем
            ButtonNewSzClick(sender, e);

            // A project counts as changed when it has at least one zone and either has never been
            // opened or saved (IsProjectLoaded false) or its current indented JSON differs as text
            // from LoadedJson. The same test guards opening, loading a database, exiting and
            // closing, and an empty or null list never prompts.
            if (_viewModel.SemanticZones?.Count > 0 &&
                (!_viewModel.IsProjectLoaded || _viewModel.LoadedJson != JsonConvert.SerializeObject(_viewModel.SemanticZones, Formatting.Indented)))
            {
                MessageBoxResult result = MessageBox.Show(@"Проект """ + _viewModel.ProjectName + @""" был изменён. Сохранить его?",
                                                          @"Внимание!",
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Exclamation);
                // Passing nulls works because SaveProjectClick only forwards them; for a project
                // never saved it opens the Save As dialog, and the reset below still runs whether
                // the user saves or cancels there.
                if (result == MessageBoxResult.Yes) SaveProjectClick(null, null);
            }
            //задаем новый проект, семантическая зона не содержится в списке зон
            _viewModel.SemanticZones.Clear();
            // The fresh zone is built after the list is cleared, so it is not part of the new
            // list; the call does nothing if no database has been loaded.
            CreateEmptyCurrentSz();
            // With IsProjectLoaded false and LoadedJson empty, the next plain Save goes through
            // the Save As dialog.
            _viewModel.IsProjectLoaded = false;
            _viewModel.ProjectName = @"NewProject.json";
            _viewModel.ProjectNameFullPath = "";
            _viewModel.LoadedJson = "";
            _viewModel.MainWindowTitle = _titleMainWindowHead + " - " + _viewModel.ProjectName;
        }

        /// <summary>
        /// Opens a JSON project. After the same unsaved-change prompt it asks for a file,
        /// deserializes the zone list and reconnects every zone to the loaded database: each zone's
        /// stored stimulus is replaced by the database's stimulus of the same name, and the
        /// candidate lists are rebuilt so they exclude reactions already chosen. Any mismatch with
        /// the loaded database empties the list and stops.
        /// </summary>
        private void OpenProjectClick(object sender, RoutedEventArgs e)
        {
            // перед загрузкой проекта из файла проверим, не был ли открыт ранее проект, если был и он не сохранён,
            // то предлагаем сохранить проект. если ответ - нет, то не создаём новый проект
            if (_viewModel.SemanticZones?.Count > 0 &&
                (!_viewModel.IsProjectLoaded || _viewModel.LoadedJson != JsonConvert.SerializeObject(_viewModel.SemanticZones, Formatting.Indented)))
            {
                MessageBoxResult result = MessageBox.Show(@"Текущий проект """ + _viewModel.ProjectName + @""" был изменён. Сохранить его?",
                                                          @"Внимание!",
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes) SaveProjectClick(null, null);
            }
            // Configure open file dialog box
            var dlg = new OpenFileDialog
                      {
                          Filter = @"JSON documents (.json)|*.json", // Filter files by extension
                          InitialDirectory = @""
                      };

            // Show open file dialog box
            bool? result1 = dlg.ShowDialog();

            // Process open file dialog box results
            if (result1 == true)
            {
                try
                {
                    // The raw file text is kept as LoadedJson, so the project counts as unchanged
                    // later only if re-serializing the rebuilt zones gives exactly this text,
                    // layout included.
                    var jsonLoaded = System.IO.File.ReadAllText(dlg.FileName);
                    _viewModel.SemanticZones = JsonConvert.DeserializeObject<ObservableCollection<SemanticZone>>(jsonLoaded);
                    _viewModel.LoadedJson = jsonLoaded;
                }
                catch (Exception)
                {
                    MessageBox.Show(@"Не могу загрузить проект из файла """ + dlg.FileName + @""". Проверьте коррекность структуры json-файла.",
                                    @"Ошибка",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    // If reading or parsing throws, the assignment to SemanticZones never
                    // completes and the earlier list stays; only LoadedJson is cleared, and the
                    // project name and path keep their old values.
                    _viewModel.LoadedJson = "";
                    return;
                }

                // Zones are checked and repaired in list order; a failure on any zone discards the
                // whole list, including zones already processed.
                foreach (var sz in _viewModel.SemanticZones)
                {
                    //проверим стимул семантической зоны - если загружена другая база данных - то выдаём ошибку и не
                    //загружаем проект, так как автоматически не можем найти соостветсвующий стимул.
                    if (sz.DbDescription.Name != _viewModel.DbDescription?.Name)
                    {
                        // Names are compared exactly; with no database loaded the right-hand side
                        // is null, so a zone that stores a database name fails here.
                        MessageBox.Show(@"Не могу загрузить проект. Для открытия данного проекта в систему должна быть загружена база данных """ + sz.DbDescription.Name + @"""",
                                        @"Ошибка",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        _viewModel.SemanticZones.Clear();
                        CreateEmptyCurrentSz();
                        return;
                    }

                    // Only the database name has to match; date and version are taken from the
                    // loaded database, so the project adopts them.
                    sz.DbDescription.Date = _viewModel.DbDescription.Date;
                    sz.DbDescription.Version = _viewModel.DbDescription.Version;

                    // Stimuli are matched by Name alone; the same lookup is repeated below to
                    // fetch the instance once it is known to exist.
                    if (_viewModel.StimulusAndReactions.FirstOrDefault(s => s.Name == sz.Stimulus.Name) == null)
                    {
                        MessageBox.Show(string.Format(@"Не могу найти стимул ""{0}"" в базе данных ""{1}"" для загрузки проекта. Проверьте наличие данного стимула в базе данных.",
                                                      sz.Stimulus.Name,
                                                      sz.DbDescription.Name),
                                        @"Ошибка",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        _viewModel.SemanticZones.Clear();
                        CreateEmptyCurrentSz();
                        return;
                    }

                    // After this assignment the zone shares the database's stimulus object, and
                    // the two loops below point every chosen reaction at it, so nothing in the
                    // zone refers to the deserialized stimulus any longer.
                    sz.Stimulus = _viewModel.StimulusAndReactions.FirstOrDefault(s => s.Name == sz.Stimulus.Name);
                    foreach (var reaction in sz.ReactionsKernel_Sz)
                    {
                        reaction.Stimulus = sz.Stimulus;
                    }

                    foreach (var reaction in sz.ReactionsPeriphery_Sz)
                    {
                        reaction.Stimulus = sz.Stimulus;
                    }

                    // The stimulus's reaction list is filled from the view model's reactions only
                    // when that list exists and is empty; a null list is left alone, because null
                    // compared with 0 is false.
                    if (sz.Stimulus.Reactions?.Count == 0)
                        sz.Stimulus.Reactions = new ObservableCollection<Reaction>(_viewModel.Reactions.Where(r => r.Stimulus.Name == sz.Stimulus.Name));

                    //после загрузки семантической зоны должны остаться часть реакций ядра с частотами (весами) больше
                    //одного и часть периферии (остальные с частотами (весами) равными 1, если часть элементов ядра или периферии
                    //не выбрана - выбираем ее)
                    sz.ReactionsKernel = new ObservableCollection<Reaction>(sz.Stimulus.Reactions.Where(r => r.Frequency > 1));
                    // A reaction whose frequency is neither above 1 nor exactly 1 goes into
                    // neither candidate list.
                    sz.ReactionsPeriphery = new ObservableCollection<Reaction>(sz.Stimulus.Reactions.Where(r => r.Frequency == 1));

                    //теперь из списков реакций ядра и периферии исключим уже загруженные в выбранные реакции
                    for (int i = sz.ReactionsKernel.Count - 1; i >= 0; i--)
                    {
                        foreach (var reaction in sz.ReactionsKernel_Sz)
                        {
                            // The index check is needed because the inner loop keeps running after
                            // a removal. With candidates [a, b, c] and c already chosen, i = 2
                            // removes c and the count drops to 2, so the remaining comparisons for
                            // i = 2 would otherwise index past the end. Matching is by
                            // ReactionName, not by object.
                            if (i < sz.ReactionsKernel.Count && sz.ReactionsKernel[i].ReactionName == reaction.ReactionName)
                            {
                                sz.ReactionsKernel.RemoveAt(i);
                            }
                        }
                    }
                    for (int i = sz.ReactionsPeriphery.Count - 1; i >= 0; i--)
                    {
                        foreach (var reaction in sz.ReactionsPeriphery_Sz)
                        {
                            // Periphery candidates are pruned the same way, by name and from the
                            // end, so a removal never shifts an index that is still to be visited.
                            if (i < sz.ReactionsPeriphery.Count && sz.ReactionsPeriphery[i].ReactionName == reaction.ReactionName)
                            {
                                sz.ReactionsPeriphery.RemoveAt(i);
                            }
                        }
                    }

                    // назначим обработчики на изменение коллекции после загрузки, иначе ошибки при добавлении в коллекции 
                    sz.ReactionsKernel.CollectionChanged += ReactionsKernelOnCollectionChanged;
                    sz.ReactionsPeriphery.CollectionChanged += ReactionsPeripheryOnCollectionChanged;
                    sz.ReactionsKernel_Sz.CollectionChanged += ReactionsKernel_SzOnCollectionChanged;
                    sz.ReactionsPeriphery_Sz.CollectionChanged += ReactionsPeriphery_SzOnCollectionChanged;
                }

                // выберем первую семантическую зону, если нет - создадим пустую семантическую зону
                if (_viewModel.SemanticZones.Count > 0)
                {
                    // The first zone is made current by calling Selector_OnSelectionChanged
                    // directly, which copies the selection into CurrentSemanticZone and redraws
                    // all four panels.
                    _viewModel.SelectedSemanticZone = _viewModel.SemanticZones[0];
                    Selector_OnSelectionChanged(null, null);
                }

                else CreateEmptyCurrentSz();

                //обновляем параметры проекта
                _viewModel.IsProjectLoaded = true;
                // SafeFileName gives the bare name shown in the title; FileName gives the full
                // path that a later plain Save writes to.
                _viewModel.ProjectName = dlg.SafeFileName;
                _viewModel.ProjectNameFullPath = dlg.FileName;
                _viewModel.MainWindowTitle = _titleMainWindowHead + " - " + _viewModel.ProjectName;
            }
        }

        /// <summary>
        /// Plain save: a project with a known file (opened or saved before) is rewritten in place,
        /// otherwise the user is sent to Save As.
        /// </summary>
        private void SaveProjectClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.IsProjectLoaded)
            {
                SaveProject(_viewModel.ProjectName,_viewModel.ProjectNameFullPath);
            }

            else
            {
                SaveAsProjectClick(sender, e);
            }
        }

        /// <summary>
        /// Asks for a target file, suggesting "SemanticZones.json", and saves there; cancelling the
        /// dialog leaves the project state untouched.
        /// </summary>
        private void SaveAsProjectClick(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            var dlg = new SaveFileDialog
                      {
                          FileName = @"SemanticZones", // Default file name
                          DefaultExt = @".json", // Default file extension
                          Filter = @"JSON documents (.json)|*.json" // Filter files by extension
                      };

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                SaveProject(dlg.SafeFileName, dlg.FileName);
            }
        }

        /// <summary>
        /// Serializes the zone list in the same indented format the unsaved-change checks use and
        /// writes it to the full path. Only after a successful write is the project marked as
        /// loaded and LoadedJson set to the written text, so the next check finds no change; a
        /// failure shows the exception message and changes nothing.
        /// </summary>
        private void SaveProject(string filename, string filenameFullPath)
        {
            try
            {
                string json = JsonConvert.SerializeObject(_viewModel.SemanticZones, Formatting.Indented);
                System.IO.File.WriteAllText(filenameFullPath, json);

                _viewModel.IsProjectLoaded = true;
                _viewModel.ProjectName = filename;
                _viewModel.ProjectNameFullPath = filenameFullPath;
                _viewModel.LoadedJson = json;
                _viewModel.MainWindowTitle = _titleMainWindowHead + " - " + _viewModel.ProjectName;
            }
            catch (Exception exception)
            {
                MessageBox.Show(@"Не могу сохранить проект в файл """ + filename + @""" по причине: " + exception.Message,
                                @"Ошибка",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exports the zone list as a Word document. It writes a header and summary table for the
        /// first zone's stimulus, an intensity table with rankings of chosen kernel and periphery
        /// weight, an extent table with a ranking by number of chosen reactions, and a source
        /// footer. The finished file is saved and then started.
        /// </summary>
        private void GenerateSemanticZoneClick(object sender, RoutedEventArgs e)
        {
            // The report needs at least one zone, because the headers and summary come from the
            // first zone's stimulus; a null list does not stop here, since null compared with 0 is
            // false.
            if (_viewModel.SemanticZones?.Count == 0)
            {
                MessageBox.Show(@"Не могу сгенерировать отчёт, так как список семантических зон пуст.",
                                    @"Ошибка",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                return;
            }

            // Configure save file dialog box
            var dlg = new SaveFileDialog
            {
                FileName = @"Report", // Default file name
                DefaultExt = @".docx", // Default file extension
                Filter = @"Документ Word (.docx)|*.docx" // Filter files by extension
            };

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                try
                {
                    // DocX.Create prepares a document in memory for the chosen path; nothing is
                    // written until document.Save below, and any exception while building or
                    // saving is caught and reported with the file name.
                    using (var document = DocX.Create(dlg.FileName))
                    {
                        // One formatting object, Times New Roman at size 12, is passed to every
                        // paragraph and every cell text, so the whole report shares it.
                        var defaultFormatting = new Xceed.Words.NET.Formatting() { FontFamily = new Font("Times New Roman"), Size = 12 };

                        // header
                        var par = document.InsertParagraph(@"Ассоциативное поле """ + _viewModel.SemanticZones.First().Stimulus.Name + @"""" + "\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        // table 1
                        var t1 = document.AddTable(2, 5);
                        // Table 1 is two rows by five columns: captions on top, and the first
                        // zone's stimulus statistics (Total, Dif, Stable, Single, Ignored) below.
                        t1.Alignment = Alignment.center;

                        //header column
                        t1.Rows[0].Cells[0].Paragraphs.First().Append(@"Всего реакций", defaultFormatting);
                        t1.Rows[0].Cells[0].Paragraphs.First().Alignment = Alignment.center;

                        // Captions depend on the database direction: a forward database uses the
                        // short captions, and a reverse one adds a noun to the second, third and
                        // fourth captions.
                        if (_viewModel.DbDescription.IsForward)
                            t1.Rows[0].Cells[1].Paragraphs.First().Append(@"Разных", defaultFormatting);
                        else
                            t1.Rows[0].Cells[1].Paragraphs.First().Append(@"Разных стимулов", defaultFormatting);
                        t1.Rows[0].Cells[1].Paragraphs.First().Alignment = Alignment.center;

                        if (_viewModel.DbDescription.IsForward)
                            t1.Rows[0].Cells[2].Paragraphs.First().Append(@"Устойчивых", defaultFormatting);
                        else
                            t1.Rows[0].Cells[2].Paragraphs.First().Append(@"Устойчивых реакций", defaultFormatting);
                        t1.Rows[0].Cells[2].Paragraphs.First().Alignment = Alignment.center;

                        if (_viewModel.DbDescription.IsForward)
                            t1.Rows[0].Cells[3].Paragraphs.First().Append(@"Единичных", defaultFormatting);
                        else
                            t1.Rows[0].Cells[3].Paragraphs.First().Append(@"Единичных реакций", defaultFormatting);
                        t1.Rows[0].Cells[3].Paragraphs.First().Alignment = Alignment.center;

                        t1.Rows[0].Cells[4].Paragraphs.First().Append(@"Отказов", defaultFormatting);
                        t1.Rows[0].Cells[4].Paragraphs.First().Alignment = Alignment.center;

                        //value column
                        t1.Rows[1].Cells[0].Paragraphs.First().Append(_viewModel.SemanticZones.First().Stimulus.Total.ToString(), defaultFormatting);
                        t1.Rows[1].Cells[0].Paragraphs.First().Alignment = Alignment.center;
                        t1.Rows[1].Cells[1].Paragraphs.First().Append(_viewModel.SemanticZones.First().Stimulus.Dif.ToString(), defaultFormatting);
                        t1.Rows[1].Cells[1].Paragraphs.First().Alignment = Alignment.center;
                        t1.Rows[1].Cells[2].Paragraphs.First().Append(_viewModel.SemanticZones.First().Stimulus.Stable.ToString(), defaultFormatting);
                        t1.Rows[1].Cells[2].Paragraphs.First().Alignment = Alignment.center;
                        t1.Rows[1].Cells[3].Paragraphs.First().Append(_viewModel.SemanticZones.First().Stimulus.Single.ToString(), defaultFormatting);
                        t1.Rows[1].Cells[3].Paragraphs.First().Alignment = Alignment.center;
                        t1.Rows[1].Cells[4].Paragraphs.First().Append(_viewModel.SemanticZones.First().Stimulus.Ignored.ToString(), defaultFormatting);
                        t1.Rows[1].Cells[4].Paragraphs.First().Alignment = Alignment.center;

                        // A table made with AddTable appears in the document only once it is
                        // inserted, so each table is inserted after all its cells are filled.
                        document.InsertTable(t1);

                        // header2
                        par = document.InsertParagraph("\n", false, defaultFormatting);
                        par = document.InsertParagraph(@"Статистика интенсивности зон АП """ + _viewModel.SemanticZones.First().Stimulus.Name + @"""" + "\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        // table 2
                        var t2 = document.AddTable(_viewModel.SemanticZones.Count + 1, 6);
                        // Table 2 has a header row plus one row per zone, in list order, across
                        // six columns.
                        t2.Alignment = Alignment.center;

                        //header columns
                        t2.Rows[0].Cells[0].Paragraphs.First().Append(@"№", defaultFormatting);
                        t2.Rows[0].Cells[1].Paragraphs.First().Append(@"Название зоны", defaultFormatting);
                        t2.Rows[0].Cells[2].Paragraphs.First().Append(@"Устойчивые ассоциаты", defaultFormatting);
                        t2.Rows[0].Cells[3].Paragraphs.First().Append(@"% от всех устойчивых", defaultFormatting);
                        t2.Rows[0].Cells[4].Paragraphs.First().Append(@"Единичные ассоциаты", defaultFormatting);
                        t2.Rows[0].Cells[5].Paragraphs.First().Append(@"% от всех единичных", defaultFormatting);

                        //value columns
                        for (int i = 0; i < _viewModel.SemanticZones.Count; i++)
                        {
                            // Chosen kernel reactions are listed as "name frequency; " and chosen
                            // periphery reactions as "name; ", in the order they were added to the
                            // zone; the trailing separator stays in place.
                            var stringRkernel = "";
                            var stringRperiphery = "";
                            foreach (var reaction in _viewModel.SemanticZones[i].ReactionsKernel_Sz)
                                stringRkernel = stringRkernel + reaction.ReactionName + " " + reaction.Frequency + "; ";
                            foreach (var reaction in _viewModel.SemanticZones[i].ReactionsPeriphery_Sz)
                                stringRperiphery = stringRperiphery + reaction.ReactionName + "; ";

                            // Zones are numbered from 1 by their position in the list, and the
                            // rankings below reuse this numbering.
                            t2.Rows[i + 1].Cells[0].Paragraphs.First().Append(@"Зона " + (i + 1), defaultFormatting);
                            t2.Rows[i + 1].Cells[1].Paragraphs.First().Append(_viewModel.SemanticZones[i].Name, defaultFormatting);
                            t2.Rows[i + 1].Cells[2].Paragraphs.First().Append(stringRkernel, defaultFormatting);
                            // Percentages and absolute values are the ones stored on each zone
                            // when its reactions were moved; they are not recomputed here.
                            t2.Rows[i + 1].Cells[3].Paragraphs.First().Append(_viewModel.SemanticZones[i].KernelPercent + "% (" + _viewModel.SemanticZones[i].KernelAbs + ")", defaultFormatting);
                            t2.Rows[i + 1].Cells[4].Paragraphs.First().Append(stringRperiphery, defaultFormatting);
                            t2.Rows[i + 1].Cells[5].Paragraphs.First().Append(_viewModel.SemanticZones[i].PeripheryPercent + "% (" + _viewModel.SemanticZones[i].PeripheryAbs + ")", defaultFormatting);

                        }

                        document.InsertTable(t2);

                        // psychoglosses header
                        par = document.InsertParagraph("\n\nПсихоглоссы интенсивности\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        par = document.InsertParagraph("Устойчивая часть\n", false, defaultFormatting);

                        // The intensity ranking orders zones by KernelAbs, largest first, and
                        // OrderByDescending keeps list order among equal values. Zones at
                        // positions 1, 2 and 3 with KernelAbs 5, 8 and 5 give "Зона 2 (…) --> Зона
                        // 1 (…) = Зона 3 (…)".
                        var sortedSzKernel = _viewModel.SemanticZones.OrderByDescending(s => s.KernelAbs).ToList();
                        var strForKernel = "";
                        for (var i = 0; i < sortedSzKernel.Count; i++)
                        {
                            // The zone's position in the original list, found with IndexOf, keeps
                            // its number the same as in table 2.
                            var index = _viewModel.SemanticZones.IndexOf(sortedSzKernel[i]);
                            strForKernel = strForKernel + @"Зона " + (index + 1) + " (" + sortedSzKernel[i].Name + @")";
                            // The last zone gets no separator; every other zone is followed by " =
                            // " when the next zone has the same value and " --> " when the next
                            // value is smaller.
                            if (i == sortedSzKernel.Count - 1) break;
                            if (sortedSzKernel[i].KernelAbs == sortedSzKernel[i + 1].KernelAbs)
                                strForKernel = strForKernel + " = ";
                            else
                                strForKernel = strForKernel + " --> ";
                        }

                        par = document.InsertParagraph(strForKernel + "\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        par = document.InsertParagraph("Периферийная часть\n", false, defaultFormatting);

                        // The periphery ranking works the same way on PeripheryAbs.
                        var sortedSzPeriphery = _viewModel.SemanticZones.OrderByDescending(s => s.PeripheryAbs).ToList();
                        var strForPeriphery = "";
                        for (var i = 0; i < sortedSzPeriphery.Count; i++)
                        {
                            var index = _viewModel.SemanticZones.IndexOf(sortedSzPeriphery[i]);
                            strForPeriphery = strForPeriphery + @"Зона " + (index + 1) + " (" + sortedSzPeriphery[i].Name + @")";
                            if (i == sortedSzPeriphery.Count - 1) break;
                            if (sortedSzPeriphery[i].PeripheryAbs == sortedSzPeriphery[i + 1].PeripheryAbs)
                                strForPeriphery = strForPeriphery + " = ";
                            else
                                strForPeriphery = strForPeriphery + " --> ";
                        }

                        par = document.InsertParagraph(strForPeriphery + "\n\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;


                        // table 3 - extension
                        par = document.InsertParagraph(@"Статистика экстенсивности зон АП """ + _viewModel.SemanticZones.First().Stimulus.Name + @"""" + "\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;


                        // Table 3 lists, for each zone, all its chosen reactions and their count
                        // as a share of the stimulus's Dif.
                        var t3 = document.AddTable(_viewModel.SemanticZones.Count + 1, 4);
                        t3.Alignment = Alignment.center;

                        //header columns
                        t3.Rows[0].Cells[0].Paragraphs.First().Append(@"№", defaultFormatting);
                        t3.Rows[0].Cells[1].Paragraphs.First().Append(@"Название зоны", defaultFormatting);
                        t3.Rows[0].Cells[2].Paragraphs.First().Append(@"Ассоциаты", defaultFormatting);
                        t3.Rows[0].Cells[3].Paragraphs.First().Append(@"% от всех разных", defaultFormatting);

                        //value columns
                        for (int i = 0; i < _viewModel.SemanticZones.Count; i++)
                        {
                            var strConcat = "";
                            // Kernel reactions come first with their frequencies, then periphery
                            // reactions by name only.
                            foreach (var reaction in _viewModel.SemanticZones[i].ReactionsKernel_Sz) strConcat = strConcat + reaction.ReactionName + " " + reaction.Frequency + "; ";
                            foreach (var reaction in _viewModel.SemanticZones[i].ReactionsPeriphery_Sz) strConcat = strConcat + reaction.ReactionName + "; ";

                            t3.Rows[i + 1].Cells[0].Paragraphs.First().Append(@"Зона " + (i + 1), defaultFormatting);
                            t3.Rows[i + 1].Cells[1].Paragraphs.First().Append(_viewModel.SemanticZones[i].Name, defaultFormatting);
                            t3.Rows[i + 1].Cells[2].Paragraphs.First().Append(strConcat, defaultFormatting);
                            // The count is cast to decimal before it is multiplied and divided, so
                            // the share is exact before rounding to two places. For example, 3
                            // kernel and 2 periphery reactions with Dif 40 give 500 / 40 = 12.5
                            // and a count of 5. A Dif of 0 throws here and ends in the catch
                            // below.
                            t3.Rows[i + 1].Cells[3].Paragraphs.First().Append(Math.Round(
                                ((decimal)(_viewModel.SemanticZones[i].ReactionsPeriphery_Sz.Count + _viewModel.SemanticZones[i].ReactionsKernel_Sz.Count) * 100) /
                                _viewModel.SemanticZones[i].Stimulus.Dif, 2) + "% (" + (_viewModel.SemanticZones[i].ReactionsPeriphery_Sz.Count + _viewModel.SemanticZones[i].ReactionsKernel_Sz.Count) + ")", defaultFormatting);
                        }

                        document.InsertTable(t3);

                        // psychoglosses header
                        par = document.InsertParagraph("\n\nПсихоглоссы экстенсивности\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        // The extent ranking orders zones by their total number of chosen
                        // reactions and uses the same tie and separator rules as the intensity
                        // rankings.
                        var sortedSzFull = _viewModel.SemanticZones.OrderByDescending(s => s.ReactionsKernel_Sz.Count + s.ReactionsPeriphery_Sz.Count).ToList();
                        var strForFull = "";
                        for (var i = 0; i < sortedSzFull.Count; i++)
                        {
                            var index = _viewModel.SemanticZones.IndexOf(sortedSzFull[i]);
                            strForFull = strForFull + @"Зона " + (index + 1) + " (" + sortedSzFull[i].Name + @")";
                            if (i == sortedSzFull.Count - 1) break;
                            if (sortedSzFull[i].ReactionsKernel_Sz.Count + sortedSzFull[i].ReactionsPeriphery_Sz.Count ==
                                sortedSzFull[i + 1].ReactionsKernel_Sz.Count + sortedSzFull[i + 1].ReactionsPeriphery_Sz.Count)
                                strForFull = strForFull + " = ";
                            else
                                strForFull = strForFull + " --> ";
                        }

                        par = document.InsertParagraph(strForFull + "\n", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        // Two empty lines are appended to the last ranking paragraph to space it
                        // from the footer.
                        par.AppendLine();
                        par.AppendLine();

                        // footer
                        par = document.InsertParagraph("Данные получены с помощью экспертного обучающего приложения (авторы: Иванова А.А., Петров Б.Б.) к ресурсу СИБАС. ", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        par.AppendLine();

                        // The citation line is built from the loaded database's name, date and
                        // authors; the access time follows in the next paragraph.
                        par = document.InsertParagraph(_viewModel.DbDescription.Name + " (" + _viewModel.DbDescription.Date + ") (авторы-составители " + _viewModel.DbDescription.Authors + "). URL: http://assoc-dictionary.example", false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        // Day-first date and 24-hour time of the moment the report is generated.
                        par = document.InsertParagraph("Дата обращения: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), false, defaultFormatting);
                        par.Alignment = Alignment.center;

                        par.AppendLine();

                        // Writes the document to the chosen path; the file is started only after
                        // this call succeeds.
                        document.Save();

                        // Starting the .docx as a process leaves it to the system to open the
                        // file; a failure here also lands in the catch below, after the file has
                        // already been saved.
                        Process process = new Process();
                        process.StartInfo.FileName = dlg.FileName;
                        process.Start();
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(@"Не могу сохранить отчёт в Word документ """ + dlg.FileName + @""" по причине: " + exception.Message,
                                    @"Ошибка",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Opens the user guide PDF through a path relative to the current working directory.
        /// </summary>
        private void HelpClick(object sender, RoutedEventArgs e)
        {
            Process process = new Process();
            process.StartInfo.FileName = @"Help\UserGuide.pdf";
            process.Start();
        }
        /// <summary>
        /// Exit from the menu: offers to save a changed project using the same test as above, then
        /// shuts the application down whether or not saving succeeded.
        /// </summary>
        private void ExitClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SemanticZones?.Count > 0 &&
                (!_viewModel.IsProjectLoaded || _viewModel.LoadedJson != JsonConvert.SerializeObject(_viewModel.SemanticZones, Formatting.Indented)))
            {
                MessageBoxResult result = MessageBox.Show(@"Текущий проект """ + _viewModel.ProjectName + @""" был изменён. Сохранить его перед выходом?",
                                                          @"Внимание!",
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes) SaveProjectClick(null, null);
            }
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Moves the checked kernel candidates into the zone's chosen kernel. It then recomputes
        /// KernelAbs as the sum of chosen frequencies, and KernelPercent as that sum's share of the
        /// stimulus's Stable count, rounded to two places.
        /// </summary>
        private void ButtonForwardKernelClick(object sender, RoutedEventArgs e)
        {
            // Names are gathered from the buttons before anything moves, because each Remove or
            // Add raises CollectionChanged, which rebuilds KernelGrid and would change the
            // Children being enumerated. The candidate grid holds one WrapPanel of buttons per
            // frequency row, and each button's Uid is the reaction name.
            List<string> selectedReactions = new List<string>();
            foreach (var item in KernelGrid.Children)
            {
                if (item is WrapPanel)
                {
                    foreach (var wrapPanelItem in ((WrapPanel)item).Children)
                    {
                        if (wrapPanelItem is ToggleButton)
                        {
                            if (((ToggleButton)wrapPanelItem).IsChecked.Value)
                                selectedReactions.Add(((ToggleButton)wrapPanelItem).Uid);
                        }
                    }
                }
            }

            foreach (var reactionName in selectedReactions)
            {
                // Reactions are found by name; a name that is no longer among the candidates is
                // skipped.
                var reaction = _viewModel.CurrentSemanticZone.ReactionsKernel.FirstOrDefault(r => r.ReactionName == reactionName);
                if (reaction != null)
                {
                    _viewModel.CurrentSemanticZone.ReactionsKernel.Remove(reaction);
                    _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Add(reaction);

                    // The sum is taken over all chosen kernel reactions each time, so chosen
                    // frequencies 5 and 3 always give KernelAbs 8, whatever the order of the
                    // moves.
                    _viewModel.CurrentSemanticZone.KernelAbs = _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Sum(r => r.Frequency);
                    _viewModel.CurrentSemanticZone.KernelPercent = _viewModel.CurrentSemanticZone.KernelAbs / _viewModel.SelectedStimulus.Stable * 100;
                    _viewModel.CurrentSemanticZone.KernelPercent = Math.Round(_viewModel.CurrentSemanticZone.KernelPercent, 2);
                }
            }
        }

        /// <summary>
        /// Reverse of ButtonForwardKernelClick: checked buttons in KernelGrid_Sz send their
        /// reactions back to the candidates, and the totals are recomputed from what stays chosen.
        /// </summary>
        private void ButtonBackwardKernelClick(object sender, RoutedEventArgs e)
        {
            List<string> selectedReactions = new List<string>();
            foreach (var item in KernelGrid_Sz.Children)
            {
                if (item is WrapPanel)
                {
                    foreach (var wrapPanelItem in ((WrapPanel)item).Children)
                    {
                        if (wrapPanelItem is ToggleButton)
                        {
                            if (((ToggleButton)wrapPanelItem).IsChecked.Value)
                                selectedReactions.Add(((ToggleButton)wrapPanelItem).Uid);
                        }
                    }
                }
            }

            foreach (var reactionName in selectedReactions)
            {
                var reaction = _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.FirstOrDefault(r => r.ReactionName == reactionName);
                if (reaction != null)
                {
                    _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Remove(reaction);
                    _viewModel.CurrentSemanticZone.ReactionsKernel.Add(reaction);

                    _viewModel.CurrentSemanticZone.KernelAbs = _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Sum(r => r.Frequency);
                    _viewModel.CurrentSemanticZone.KernelPercent = _viewModel.CurrentSemanticZone.KernelAbs / _viewModel.SelectedStimulus.Stable * 100;
                    _viewModel.CurrentSemanticZone.KernelPercent = Math.Round(_viewModel.CurrentSemanticZone.KernelPercent, 2);
                }
            }
        }

        /// <summary>
        /// Moves checked periphery candidates into the chosen periphery; the periphery panel is a
        /// flat WrapPanel, so the buttons are its direct children. PeripheryAbs is the sum of
        /// chosen frequencies, and PeripheryPercent is that sum's share of the stimulus's Single
        /// count.
        /// </summary>
        private void ButtonForwardPeripheryClick(object sender, RoutedEventArgs e)
        {
            List<string> selectedReactions = new List<string>();
            foreach (var item in PeripheryWrapPanel.Children)
            {
                if (item is ToggleButton)
                {
                    if (((ToggleButton)item).IsChecked.Value)
                        selectedReactions.Add(((ToggleButton)item).Uid);
                }
            }

            foreach (var reactionName in selectedReactions)
            {
                Reaction reaction = _viewModel.CurrentSemanticZone.ReactionsPeriphery.FirstOrDefault(r => r.ReactionName == reactionName);
                if (reaction != null)
                {
                    _viewModel.CurrentSemanticZone.ReactionsPeriphery.Remove(reaction);
                    _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Add(reaction);

                    _viewModel.CurrentSemanticZone.PeripheryAbs = _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Sum(r => r.Frequency);
                    _viewModel.CurrentSemanticZone.PeripheryPercent = _viewModel.CurrentSemanticZone.PeripheryAbs / _viewModel.SelectedStimulus.Single * 100;
                    _viewModel.CurrentSemanticZone.PeripheryPercent = Math.Round(_viewModel.CurrentSemanticZone.PeripheryPercent, 2);
                }
            }
        }

        /// <summary>
        /// Sends checked chosen periphery reactions back to the candidates. When Single is 0, only
        /// PeripheryAbs is updated and the percentage keeps its previous value.
        /// </summary>
        private void ButtonBackwardPeripheryClick(object sender, RoutedEventArgs e)
        {
            List<string> selectedReactions = new List<string>();
            foreach (var item in Periphery_SzWrapPanel.Children)
            {
                if (item is ToggleButton)
                {
                    if (((ToggleButton)item).IsChecked.Value)
                        selectedReactions.Add(((ToggleButton)item).Uid);
                }
            }

            foreach (var reactionName in selectedReactions)
            {
                Reaction reaction = _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.FirstOrDefault(r => r.ReactionName == reactionName);
                if (reaction != null)
                {
                    _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Remove(reaction);
                    _viewModel.CurrentSemanticZone.ReactionsPeriphery.Add(reaction);

                    _viewModel.CurrentSemanticZone.PeripheryAbs = _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Sum(r => r.Frequency);
                    if (_viewModel.SelectedStimulus.Single > 0)
                    {
                        _viewModel.CurrentSemanticZone.PeripheryPercent = _viewModel.CurrentSemanticZone.PeripheryAbs / _viewModel.SelectedStimulus.Single * 100;
                        _viewModel.CurrentSemanticZone.PeripheryPercent = Math.Round(_viewModel.CurrentSemanticZone.PeripheryPercent, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Double-click path for one kernel candidate: the button's Uid gives the reaction name,
        /// and a name not found among the candidates does nothing. The percentage is updated only
        /// when Stable is positive.
        /// </summary>
        private void ToggleButtonForwardKernelDoubleClick(ToggleButton reactionButton)
        {
            var reactionName = reactionButton.Uid;
            var reaction = _viewModel.CurrentSemanticZone.ReactionsKernel.FirstOrDefault(r => r.ReactionName == reactionName);
            if (reaction == null) return;

            _viewModel.CurrentSemanticZone.ReactionsKernel.Remove(reaction);
            _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Add(reaction);

            _viewModel.CurrentSemanticZone.KernelAbs = _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Sum(r => r.Frequency);
            if (_viewModel.SelectedStimulus.Stable > 0)
            {
                _viewModel.CurrentSemanticZone.KernelPercent = _viewModel.CurrentSemanticZone.KernelAbs / _viewModel.SelectedStimulus.Stable * 100;
                _viewModel.CurrentSemanticZone.KernelPercent = Math.Round(_viewModel.CurrentSemanticZone.KernelPercent, 2);
            }
        }

        /// <summary>
        /// A double-click on a chosen kernel reaction returns it to the candidates, with the same
        /// Stable guard.
        /// </summary>
        private void ToggleButtonBackwardKernelDoubleClick(ToggleButton reactionButton)
        {
            var reactionName = reactionButton.Uid;
            var reaction = _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.FirstOrDefault(r => r.ReactionName == reactionName);
            if (reaction == null) return;

            _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Remove(reaction);
            _viewModel.CurrentSemanticZone.ReactionsKernel.Add(reaction);

            _viewModel.CurrentSemanticZone.KernelAbs = _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.Sum(r => r.Frequency);
            if (_viewModel.SelectedStimulus.Stable > 0)
            {
                _viewModel.CurrentSemanticZone.KernelPercent = _viewModel.CurrentSemanticZone.KernelAbs / _viewModel.SelectedStimulus.Stable * 100;
                _viewModel.CurrentSemanticZone.KernelPercent = Math.Round(_viewModel.CurrentSemanticZone.KernelPercent, 2);
            }
        }

        /// <summary>
        /// A double-click on a periphery candidate moves it into the chosen periphery; the
        /// percentage is updated only when Single is positive.
        /// </summary>
        private void ToggleButtonForwardPeripheryDoubleClick(ToggleButton reactionButton)
        {
            var reactionName = reactionButton.Uid;
            var reaction = _viewModel.CurrentSemanticZone.ReactionsPeriphery.FirstOrDefault(r => r.ReactionName == reactionName);
            if (reaction == null) return;

            _viewModel.CurrentSemanticZone.ReactionsPeriphery.Remove(reaction);
            _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Add(reaction);

            _viewModel.CurrentSemanticZone.PeripheryAbs = _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Sum(r => r.Frequency);
            if (_viewModel.SelectedStimulus.Single > 0)
            {
                _viewModel.CurrentSemanticZone.PeripheryPercent = _viewModel.CurrentSemanticZone.PeripheryAbs / _viewModel.SelectedStimulus.Single * 100;
                _viewModel.CurrentSemanticZone.PeripheryPercent = Math.Round(_viewModel.CurrentSemanticZone.PeripheryPercent, 2);
            }
        }

        /// <summary>
        /// A double-click on a chosen periphery reaction returns it to the candidates, with the
        /// same Single guard.
        /// </summary>
        private void ToggleButtonBackwardPeripheryDoubleClick(ToggleButton reactionButton)
        {
            var reactionName = reactionButton.Uid;
            var reaction = _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.FirstOrDefault(r => r.ReactionName == reactionName);
            if (reaction == null) return;

            _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Remove(reaction);
            _viewModel.CurrentSemanticZone.ReactionsPeriphery.Add(reaction);

            _viewModel.CurrentSemanticZone.PeripheryAbs = _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.Sum(r => r.Frequency);
            if (_viewModel.SelectedStimulus.Single > 0)
            {
                _viewModel.CurrentSemanticZone.PeripheryPercent = _viewModel.CurrentSemanticZone.PeripheryAbs / _viewModel.SelectedStimulus.Single * 100;
                _viewModel.CurrentSemanticZone.PeripheryPercent = Math.Round(_viewModel.CurrentSemanticZone.PeripheryPercent, 2);
            }
        }

        /// <summary>
        /// Loads a database file. The current project is closed as in NewProjectClick, then
        /// DbManager reads the description, stimuli and reactions into the view model. The first
        /// stimulus is selected, a fresh zone is built for it, and the project and zone commands
        /// are enabled; any exception in this sequence shows a single error message.
        /// </summary>
        private void LoadDatabase_OnClick(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            var dlg = new OpenFileDialog
                      {
                          Filter = @"Database files (*.db;*.sqlite)|*.db;*.sqlite|All files (*.*)|*.*",
                          InitialDirectory = @""
                      };

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                try
                {
                    //при выборе другой базы данных необходимо начать работать с новым проектом, так как могут не совпадать
                    //семенатическая зона и стимул, которых может не быть в другой базе данных, необходимо предлагать сохранить 
                    //текущий проект
                    ButtonNewSzClick(sender, e);
                    if (_viewModel.SemanticZones?.Count > 0 &&
                        (!_viewModel.IsProjectLoaded || _viewModel.LoadedJson != JsonConvert.SerializeObject(_viewModel.SemanticZones, Formatting.Indented)))
                    {
                        MessageBoxResult res = MessageBox.Show(@"Проект """ + _viewModel.ProjectName + @""" был изменён. Сохранить его?",
                                                               @"Внимание!",
                                                               MessageBoxButton.YesNo,
                                                               MessageBoxImage.Exclamation);
                        if (res == MessageBoxResult.Yes) SaveProjectClick(null, null);
                    }

                    //задаем новый проект, семантическая зона не содержится в списке зон
                    _viewModel.SemanticZones.Clear();
                    // This first reset still uses the stimulus selected before the new database,
                    // or does nothing if no database was loaded earlier.
                    CreateEmptyCurrentSz();
                    _viewModel.IsProjectLoaded = false;
                    _viewModel.ProjectName = @"NewProject.json";
                    _viewModel.ProjectNameFullPath = "";
                    _viewModel.LoadedJson = "";
                    _viewModel.MainWindowTitle = _titleMainWindowHead + " - " + _viewModel.ProjectName;


                    // The database is read only after the project has been reset, so a database
                    // that fails to load leaves an empty project behind.
                    var dbManager = new DbManager(dlg.FileName);
                    _viewModel.DbDescription = dbManager.GetDbDescription();
                    // The direction flag decides what the entries mean: in a forward database the
                    // user picks a stimulus and sees its reactions, otherwise the roles are
                    // swapped, and the labels follow.
                    if (_viewModel.DbDescription.IsForward)
                    {
                        _viewModel.LabelStimulusReactionCombo = "Выберите стимул:";
                        _viewModel.LabelStimulusReactionTable = "РЕАКЦИЯ";
                    }
                    else
                    {
                        _viewModel.LabelStimulusReactionCombo = "Выберите реакцию:";
                        _viewModel.LabelStimulusReactionTable = "СТИМУЛ";
                    }

                    _viewModel.StimulusAndReactions = dbManager.GetDbStimulus();
                    // Reactions are read with the direction flag; OpenProjectClick uses this list
                    // to fill a stimulus whose own reaction list is empty.
                    _viewModel.Reactions = dbManager.GetDbReactions(_viewModel.DbDescription.IsForward);

                    // An empty stimulus list leaves the previous selection in place.
                    if (_viewModel.StimulusAndReactions.Count > 0)
                        _viewModel.SelectedStimulus = _viewModel.StimulusAndReactions[0];

                    // сбросим на пустую семантическую зону
                    CreateEmptyCurrentSz();

                    // The project and zone commands are switched on here, after the database has
                    // loaded without an exception.
                    _viewModel.NewProjectIsEnabled = true;
                    _viewModel.OpenProjectIsEnabled = true;
                    _viewModel.SaveProjectIsEnabled = true;
                    _viewModel.SaveAsProjectIsEnabled = true;
                    _viewModel.NewSzIsEnabled = true;
                    _viewModel.AddSzIsEnabled = true;
                    _viewModel.DeleteSzIsEnabled = true;
                }
                catch (Exception)
                {
                    MessageBox.Show(@"Не могу загрузить базу данных из файла """ + dlg.FileName + @""". Проверьте коррекность структуры базы данных.",
                                    @"Ошибка",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    return;
                }
            }
        }

        // после загрузки базы данных сбрасываем. нужно будет сбросить а загрузки проекта и при добавлении новой сем. зоны в список
        private void CreateEmptyCurrentSz()
        {
            // Without a selected stimulus or its reaction list there is nothing to split, so the
            // current zone stays unchanged; this is the state before any database is loaded.
            if (_viewModel.SelectedStimulus?.Reactions == null) return;

            // Each call makes a new zone object with its own four collections, so a zone already
            // in the list is never reused as the fresh zone. Candidates are split by frequency,
            // above 1 to the kernel and exactly 1 to the periphery, and the chosen lists start
            // empty. DbDescription and Stimulus are references shared with the view model.
            _viewModel.CurrentSemanticZone = new SemanticZone
                                             {
                                                 Name = @"Новая зона",
                                                 DbDescription = _viewModel.DbDescription,
                                                 Stimulus = _viewModel.SelectedStimulus,
                                                 ReactionsKernel = new ObservableCollection<Reaction>(_viewModel.SelectedStimulus.Reactions.Where(r => r.Frequency > 1)),
                                                 ReactionsPeriphery = new ObservableCollection<Reaction>(_viewModel.SelectedStimulus.Reactions.Where(r => r.Frequency == 1)),
                                                 ReactionsKernel_Sz = new ObservableCollection<Reaction>(),
                                                 ReactionsPeriphery_Sz = new ObservableCollection<Reaction>()
                                             };
            // Handlers are attached to the new collections, so every later move redraws the
            // panels.
            _viewModel.CurrentSemanticZone.ReactionsKernel.CollectionChanged += ReactionsKernelOnCollectionChanged;
            _viewModel.CurrentSemanticZone.ReactionsPeriphery.CollectionChanged += ReactionsPeripheryOnCollectionChanged;
            _viewModel.CurrentSemanticZone.ReactionsKernel_Sz.CollectionChanged += ReactionsKernel_SzOnCollectionChanged;
            _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz.CollectionChanged += ReactionsPeriphery_SzOnCollectionChanged;

            // вызываем, чтобы послестроить компоненты курезультатми
            ReactionsKernelOnCollectionChanged(null, null);
            ReactionsKernel_SzOnCollectionChanged(null, null);
            ReactionsPeripheryOnCollectionChanged(null, null);
            ReactionsPeriphery_SzOnCollectionChanged(null, null);
        }


        // отслеживание изменений реакций ядра и периферии, чтобы динамически изменять на экране
        // связан с тем, чтобы при изменении стимула семантическая зона автоматически тоже менялась
        private void ReactionsKernelOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Each handler ignores its arguments and redraws from the current zone. That is why
            // they can be called with nulls, and why a handler left on a zone that is no longer
            // current still redraws the current one; a null zone or collection leaves the panel as
            // it is.
            if (_viewModel.CurrentSemanticZone?.ReactionsKernel != null)
                CreateFrequencyReactionsTableControl(KernelGrid, _viewModel.CurrentSemanticZone.ReactionsKernel);
        }

        /// <summary>
        /// Periphery candidates are shown as a flat list of buttons sorted by name.
        /// </summary>
        private void ReactionsPeripheryOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (_viewModel.CurrentSemanticZone?.ReactionsPeriphery != null)
                CreateToggleButtonsListControl(PeripheryWrapPanel, _viewModel.CurrentSemanticZone.ReactionsPeriphery);
        }
        
        /// <summary>
        /// Chosen kernel reactions use the same frequency-row layout as the candidates.
        /// </summary>
        private void ReactionsKernel_SzOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_viewModel.CurrentSemanticZone?.ReactionsKernel_Sz != null)
                CreateFrequencyReactionsTableControl(KernelGrid_Sz, _viewModel.CurrentSemanticZone.ReactionsKernel_Sz);
        }

        /// <summary>
        /// Chosen periphery reactions use the same flat list as the periphery candidates.
        /// </summary>
        private void ReactionsPeriphery_SzOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_viewModel.CurrentSemanticZone?.ReactionsPeriphery_Sz != null)
                CreateToggleButtonsListControl(Periphery_SzWrapPanel, _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz);
        }

        // создание списка реакций ядра с заданными параметрами
        // каждый уровень частоты (весов) представлен List<ToggleButton>
        // каждый уровень частоты (веса) добавляется в Grid c удлинением по горизонтали
        private void CreateFrequencyReactionsTableControl(Grid gridName, ObservableCollection<Reaction> reactionsList)
        {
            // The grid's first row definition and first two children are kept, and everything this
            // method added before is removed; the check skips the cleanup when only that first row
            // exists.
            if (gridName.RowDefinitions.Count > 1)
            {
                gridName.Children.RemoveRange(2, gridName.Children.Count - 2);
                gridName.RowDefinitions.RemoveRange(1, gridName.RowDefinitions.Count - 1);
            }

            // Grouping by frequency yields each distinct frequency once.
            List<int> frequencyList = (from r in reactionsList
                                       group r by r.Frequency into frequencyGroup
                                       select frequencyGroup.First()
                                       into firstReaction
                                       select firstReaction.Frequency).ToList();

            // Rows run from the highest frequency down: frequencies 5, 3, 5 and 2 give three rows,
            // 5, 3 and 2, and the first row holds two buttons.
            var sortedFrequencies = from s in frequencyList orderby s descending select s;

            foreach (var freq in sortedFrequencies)
            {
                // Within a row, buttons are sorted by reaction name.
                var sorted = from r in reactionsList where r.Frequency == freq orderby r.ReactionName select r;

                gridName.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                TextBlock textBlock = new TextBlock
                                      {
                                          Text = freq.ToString(),
                                          FontSize = 12,
                                          Margin = new Thickness(5),
                                          HorizontalAlignment = HorizontalAlignment.Center,
                                          VerticalAlignment = VerticalAlignment.Top,
                                      };
                gridName.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 0);
                // Each new row uses the index of the row definition just added, with the frequency
                // label in column 0 and the buttons in column 1.
                Grid.SetRow(textBlock, gridName.RowDefinitions.Count - 1);

                var wrapPanelFreq = new WrapPanel
                                    {
                                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                                        VerticalAlignment = VerticalAlignment.Stretch
                                    };

                foreach (var reaction in sorted)
                {
                    // Uid carries the reaction name that the move handlers look up; the visible
                    // text adds the frequency in parentheses.
                    ToggleButton reactionButton = new ToggleButton
                                                  {
                                                      Width = double.NaN,
                                                      Margin = new Thickness(2),
                                                      Content = reaction.ReactionName + @" (" + reaction.Frequency + @")",
                                                      Uid = reaction.ReactionName,
                                                      Style = (Style)FindResource("MetroFlatToggleButton"),
                                                      Cursor = Cursors.Hand
                                                  };
                    // The handler compares the captured list by reference with the current zone's
                    // lists to choose a direction. A button from the candidate grid moves its
                    // reaction forward, one from the chosen grid moves it back, and a button whose
                    // list is not one of the current zone's collections does nothing.
                    reactionButton.MouseDoubleClick += (o, args) =>
                                                       {
                                                           if (reactionsList == _viewModel.CurrentSemanticZone.ReactionsKernel)
                                                               ToggleButtonForwardKernelDoubleClick(reactionButton);
                                                           if (reactionsList == _viewModel.CurrentSemanticZone.ReactionsKernel_Sz)
                                                               ToggleButtonBackwardKernelDoubleClick(reactionButton);
                                                       };
                    wrapPanelFreq.Children.Add(reactionButton);
                }
                gridName.Children.Add(wrapPanelFreq);
                Grid.SetColumn(wrapPanelFreq, 1);
                Grid.SetRow(wrapPanelFreq, gridName.RowDefinitions.Count - 1);
            }
        }

        // создание списка реакций из кнопок-переключателей, отсортированных по названию
        private void CreateToggleButtonsListControl(WrapPanel wrapPanel, ObservableCollection<Reaction> reactionsList)
        {
            // The panel holds only buttons built here, so it is cleared completely before it is
            // rebuilt.
            wrapPanel.Children.Clear();

            var sortedReactions = from r in reactionsList orderby r.ReactionName select r;

            foreach (var reaction in sortedReactions)
            {
                ToggleButton reactionButton = new ToggleButton
                                              {
                                                  Width = double.NaN,
                                                  Margin = new Thickness(2),
                                                  Content = reaction.ReactionName,
                                                  Uid = reaction.ReactionName,
                                                  Style = (Style)FindResource("MetroFlatToggleButton"),
                                                  Cursor = Cursors.Hand
                                              };
                // The same reference test as in the kernel grid chooses between the forward and
                // the backward periphery move.
                reactionButton.MouseDoubleClick += (o, args) =>
                                                   {
                                                       if (reactionsList == _viewModel.CurrentSemanticZone.ReactionsPeriphery)
                                                           ToggleButtonForwardPeripheryDoubleClick(reactionButton);
                                                       if (reactionsList == _viewModel.CurrentSemanticZone.ReactionsPeriphery_Sz)
                                                           ToggleButtonBackwardPeripheryDoubleClick(reactionButton);
                                                   };
                wrapPanel.Children.Add(reactionButton);
            }
        }

        // изменение стимула СЗ на экране - нужно менять на стимул из списка загруженных
        private void ComboBoxStimulus_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //если загружен уже проект, для этого проекта эта функция должна вызываться только при создан
            if (_viewModel.SelectedSemanticZone != null && _viewModel.SelectedSemanticZone.Stimulus == _viewModel.SelectedStimulus)
                return;

            // перед созданием новой семантической зоны проверим, была ли создана новая зона, если была то предлагаем сохранить
            // если ответ - нет, то не генерируем
            ButtonNewSzClick(sender, e);

            //создадим семантическую зону
            CreateEmptyCurrentSz();
        }

        // добавляем в список семантических зон можно только не добавленную, т.е. новую
        // при этом сохраняем при этом текущую семантическую зону в списке
        // если множество реакций ядра и периферийных пусто, так и не добавляем зону с пустыми списками добавляем
        private void ButtonAddSzClick(object sender, RoutedEventArgs e)
        {
            // A zone object already in the list cannot be added a second time; a null list counts
            // as not containing it.
            if (_viewModel.SemanticZones?.Contains(_viewModel.CurrentSemanticZone) ?? false)
            {
                MessageBox.Show(@"Вы не можете добавить текущую семантическую зону """ + _viewModel.CurrentSemanticZone.Name + @""" в список семантических зон, так как она уже добавлена. Нажмите  ""Новая"", чтобы создать новыю семантическую зону.",
                                @"Ошибка",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
            else
            {
                // Zone names must be unique within the list and are compared exactly.
                if (_viewModel.SemanticZones?.Contains(_viewModel.CurrentSemanticZone) == false &&
                    _viewModel.SemanticZones?.FirstOrDefault(sz => sz.Name == _viewModel.CurrentSemanticZone.Name) != null)
                {
                    MessageBox.Show(@"Cемантическая зона с названием """ + _viewModel.CurrentSemanticZone.Name + @""" уже существует в списке семантических зон. Дайте название текущей семантической зоны, отличное от названий семантических зон из списка.",
                                    @"Ошибка",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
                else
                {
                    // The list stores this same object, so edits made after selecting it in the
                    // list change the listed zone directly; the editor then switches to a fresh
                    // zone.
                    _viewModel.SemanticZones.Add(_viewModel.CurrentSemanticZone);
                    _viewModel.SelectedSemanticZone = null;
                    CreateEmptyCurrentSz();
                }
            }
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected zone object itself becomes current, so later moves change the listed
            // zone. When the selection is null, the current zone becomes null and the redraws
            // below leave the panels untouched.
            _viewModel.CurrentSemanticZone = _viewModel.SelectedSemanticZone;

            //обновим отображение
            ReactionsKernelOnCollectionChanged(null, null);
            ReactionsKernel_SzOnCollectionChanged(null, null);
            ReactionsPeripheryOnCollectionChanged(null, null);
            ReactionsPeriphery_SzOnCollectionChanged(null, null);
        }

        // если очищается текущая семантическая значка и в списке семнатический зон ее нету, то сначала предлагаем сохранить
        private void ButtonNewSzClick(object sender, RoutedEventArgs e)
        {
            // если в текущей зоне есть реакции, т.е. она не пуста и не добавлена, предлагаем сохранить
            if ((_viewModel.CurrentSemanticZone?.ReactionsKernel_Sz?.Count > 0 || _viewModel.CurrentSemanticZone?.ReactionsPeriphery_Sz?.Count > 0) && 
                _viewModel.SemanticZones?.Contains(_viewModel.CurrentSemanticZone) == false)
            {
                // The prompt appears only for a zone with at least one chosen reaction that is not
                // yet in the list. Answering Yes adds it through ButtonAddSzClick, which also
                // creates the fresh zone, so this method returns early; if adding fails because of
                // a duplicate name, the current zone is kept.
                MessageBoxResult result = MessageBox.Show(@"Текущая семантическая зона """ + _viewModel.CurrentSemanticZone.Name + @""" отсутствует в списке семантических зон. Сохранить текущую семантическую зону в список?",
                                                          @"Внимание!",
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    ButtonAddSzClick(sender, e);
                    return;
                }
            }

            // Answering No, or having nothing to keep, discards the current zone. The selection is
            // cleared first, so no listed zone stays selected while the editor shows the fresh
            // one.
            _viewModel.SelectedSemanticZone = null;
            CreateEmptyCurrentSz();
        }

        private void ButtonDeleteSzClick(object sender, RoutedEventArgs e)
        {
            // There is nothing to delete until a zone exists, which needs a loaded database.
            if (_viewModel.CurrentSemanticZone == null) return;

            MessageBoxResult result = MessageBox.Show(@"Вы уверены, что хотите удалить текущую семантическую зону """ + _viewModel.CurrentSemanticZone.Name + @"""?",
                                                      @"Внимание!",
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Yes)
            {
                // A zone that was never added is simply discarded; either way a fresh zone takes
                // its place.
                if (_viewModel.SemanticZones?.Contains(_viewModel.CurrentSemanticZone) ?? false)
                    _viewModel.SemanticZones.Remove(_viewModel.CurrentSemanticZone);

                _viewModel.SelectedSemanticZone = null;
                CreateEmptyCurrentSz();
            }
        }

        /// <summary>
        /// Closing the window runs the same unsaved-change prompt and then shuts the application
        /// down. The close is never cancelled, so answering No or failing to save still closes the
        /// window.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (_viewModel.SemanticZones?.Count > 0 &&
                (!_viewModel.IsProjectLoaded || _viewModel.LoadedJson != JsonConvert.SerializeObject(_viewModel.SemanticZones, Formatting.Indented)))
            {
                MessageBoxResult result = MessageBox.Show(@"Текущий проект """ + _viewModel.ProjectName + @""" был изменён. Сохранить его перед выходом?",
                                              @"Внимание!",
                                              MessageBoxButton.YesNo,
                                              MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes) SaveProjectClick(null, null);
            }
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Selects the whole zone name when the field captures the mouse, so typing replaces the
        /// old name.
        /// </summary>
        private void SzName_OnGotMouseCapture(object sender, MouseEventArgs e)
        {
            SzName.SelectAll();
        }
    }
}
