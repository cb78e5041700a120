/*
 * Offers a multi-column picker for a compound material, with one column per segment and an
 * optional leading unit column, and reports the matching sub-material when OK is pressed. The
 * material guid and the unit flag must be set, through the constructor or the properties, before
 * InitializeControl is called. InitializeControl loads the columns from the SQLite-backed
 * services, sets items, headers and a middle-of-column starting selection, and hooks the picker
 * events. On OK, the selected names are mapped back column by column to segment element ids
 * through segmentElementCollection. The sub-item with those elements is then looked up, a unit and
 * quantity are chosen, and OnOkButtonClick is raised, with its return kept in Result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.MatSegmentation;
using Syncfusion.SfPicker.XForms;
using Enum = PosSmartDevices.Enum;
namespace PosSmartDevices.Controls
{
    public class SegmentElementPicker : SfPicker
    {

        #region --- private fields ---
        /// <summary>
        /// Starting selection built by LoadSegmentElementDataSource; it is also the fallback used
        /// when OK reports an empty selection.
        /// </summary>
        ObservableCollection<object> _selectedSegmentElement = null;
        /// <summary>
        /// Collects one starting value per column in column order; LoadSegmentElementDataSource
        /// adds to it and then hands this same instance to SelectedSegmentElement.
        /// </summary>
        ObservableCollection<object> _initSelectedElements = new ObservableCollection<object>();
        #endregion
        #region --- properties ---

        public ObservableCollection<object> SelectedSegmentElement
        {
            get => _selectedSegmentElement;
            set => _selectedSegmentElement = value;
        }
        #endregion

        #region --- public properties ---
        public ObservableCollection<object> SegmentElementDataSource { get; set; }


        public ObservableCollection<string> Headers { get; set; }

        public ObservableCollection<object> SegmentElementList { get; set; }

        public string CompoundItemName { get; private set; }
        #endregion

        /// <summary>
        /// Width given to each column; CalculatePreferedColumnWidth replaces it once the column
        /// count is known.
        /// </summary>
        private int ColumnWidth = 150;
        private int DefaultColumnWidth = 150;
        /// <summary>
        /// Total width of the control, set by CalculatePreferedColumnWidth to the column count
        /// times ColumnWidth.
        /// </summary>
        public int ControlWidth { get; set; }

        private int DefaultControlWidth = 500;
        private int MaxWidth = 900;
        private int MinWidth = 300;

        #region --- constructors ---
        public SegmentElementPicker()
        {
            ControlWidth = DefaultControlWidth;
            ColumnWidth = DefaultColumnWidth;
        }
        #endregion

        #region --- constructors ---
        /// <summary>
        /// Lets the caller fix the compound material and decide whether a unit column may be shown,
        /// in one step; InitializeControl must still be called afterwards.
        /// </summary>
        public SegmentElementPicker(Guid compundItemGuid,bool showMatUnits)
        {
            ControlWidth = DefaultControlWidth;
            ColumnWidth = DefaultColumnWidth;
            compoundMatGuid = compundItemGuid;
            this.showMatUnits = showMatUnits;
        } 
        #endregion

        #region --- methodsq ---

        /// <summary>
        /// LoadSegmentElementDataSource must run before SetDataSource, because SetDataSource reads
        /// the collections it fills. With an empty guid, or an item without segments,
        /// SegmentElementDataSource stays null and SetDataSource sets nothing.
        /// </summary>
        public void InitializeControl()
        {
            LoadSegmentElementDataSource();
            SetDataSource();
            this.ColumnHeaderText = Headers;
            this.OkButtonClicked += this.OnOkButtonClickHandler;
            this.SelectionChanged += this.OnSelectionChangedHandler;

            // Widths are only computed when there is at least one column; otherwise the defaults
            // of 150 per column and 500 overall remain.
            if (SegmentElementDataSource != null && SegmentElementDataSource.Count > 0)
            {
                CalculatePreferedColumnWidth();
            }
        }

        private void SetDataSource()
        {
            if (SegmentElementDataSource != null && SegmentElementDataSource.Count > 0)
            {
                // With one column the values are flattened into a list of strings, so the picker
                // shows a single plain column and its selection is a single string rather than a
                // collection.
                if (SegmentElementDataSource.Count == 1)
                {
                    ObservableCollection<string> items = new ObservableCollection<string>();
                    ObservableCollection<object> segments = SegmentElementDataSource[0] as ObservableCollection<object>;
                    for (int i = 0; i < segments.Count; i++)
                    {
                        items.Add(Convert.ToString(segments[i]));
                    }
                    this.ItemsSource = items;
                }
                else
                    ItemsSource = SegmentElementDataSource;
            }

            // Mirrors the single-column case: one starting value is set as a plain item, several
            // are set as the whole collection.
            if (SelectedSegmentElement != null && SelectedSegmentElement.Count > 0)
            {
                if (SelectedSegmentElement.Count == 1)
                    this.SelectedItem = SelectedSegmentElement[0];
                else
                    this.SelectedItem = SelectedSegmentElement;
            }
        }

        #endregion

        #region --- private fields --
        private Guid compoundMatGuid;
        private bool showMatUnits;
        /// <summary>
        /// Unit reported on OK when no unit column is shown and HasMatUnit is set.
        /// </summary>
        private Enum.MaterialUnit selectedMatUnit;
        private bool hasMatUnit;
        private bool hasInitQty;
        /// <summary>
        /// Quantity reported on OK when HasInitQty is set; otherwise 1.0 is sent.
        /// </summary>
        private double initQty;
        /// <summary>
        /// Segments of the compound material in the order the segment service returns them; that
        /// order fixes the order of the segment columns.
        /// </summary>
        private List<Segment> segmentModelList;

        #endregion

        #region --- public properties ---
        public Guid CompoundMaterialGuid
        {
            get { return compoundMatGuid; }
            set { this.compoundMatGuid = value; }
        }
        public bool ShowMatUnits
        {
            get { return showMatUnits; }
            set { showMatUnits = value; }
        }
        public Enum.MaterialUnit SelectedMatUnit
        {
            get { return this.selectedMatUnit; }
            set { selectedMatUnit = value; }
        }
        public bool HasMatUnit
        {
            get { return this.hasMatUnit; }
            set { this.hasMatUnit = value; }
        }
        public double InitQty
        {
            get { return this.initQty; }
            set { this.initQty = value; }
        }
        public bool HasInitQty
        {
            get { return this.hasInitQty; }
            set { this.hasInitQty = value; }
        }

        #endregion
        Syncfusion.SfPicker.XForms.SelectionChangedEventArgs currentSelectionChangedEventArgs = null;
        /// <summary>
        /// Starts as a handler that accepts everything, so raising the event needs no null check;
        /// its return value ends up in Result.
        /// </summary>
        public event OkButtonClickHandler OnOkButtonClick = EmptyDelegate;
        public delegate bool OkButtonClickHandler(Material arg, Enum.MaterialUnit unit, double qty);
        /// <summary>
        /// Return value of the most recent OnOkButtonClick call.
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// Holds one pair of unit and display text for each unit the material lists. The unit
        /// column shows the texts, and OK maps the chosen text back to its unit.
        /// </summary>
        private List<KeyValuePair<Enum.MaterialUnit, string>> compoundNonDefaultUnitList = null;
        /// <summary>
        /// This segmentElementCollectin used for detecting added segment element 
        /// </summary>
        private List<List<SegmentElement>> segmentElementCollection = new List<List<SegmentElement>>();
        static bool EmptyDelegate(Material arg, Enum.MaterialUnit unit, double qty) => true;
        /// <summary>
        /// Fills Headers, SegmentElementList, segmentElementCollection, SegmentElementDataSource
        /// and the starting selection. An empty guid, an unknown material or a material without
        /// segments returns early and leaves SegmentElementDataSource null. Exceptions from the
        /// repository calls reach the caller unchanged.
        /// </summary>
        public void LoadSegmentElementDataSource()
        {
            //If guid is empty then return delegate picker will not be initilized
            if (compoundMatGuid == Guid.Empty) return;
            #region ---
            try
            {
                Material compoundItem = SqlLiteDataRepository.MaterialsService.GetMaterialByGuid(compoundMatGuid);
                //if model is null or model found and without segment then return
                if (compoundItem == null || (compoundItem != null && !compoundItem.HasSegments)) return;

                bool takeUnit = false;
                int selectedIndex = 0;
                Headers = new ObservableCollection<string>();
                ObservableCollection<object> sections = new ObservableCollection<object>();

                List<SegmentElement> segmentElementListModel = null;
                Enum.MaterialUnit compoundMatDefaultUnit = compoundItem.GetActualDefaultUnit();
                Dictionary<Enum.MaterialUnit, string> unitList = compoundItem.GetUnitList();

                ObservableCollection<object> unitCollection = new ObservableCollection<object>();

                CompoundItemName = compoundItem.ToString();

                if (unitList != null && unitList.Count > 0)
                {
                    compoundNonDefaultUnitList = new List<KeyValuePair<Enum.MaterialUnit, string>>();
                    foreach (KeyValuePair<Enum.MaterialUnit, string> model in unitList)
                    {
                        KeyValuePair<Enum.MaterialUnit, string> pair = new KeyValuePair<Enum.MaterialUnit, string>(model.Key, compoundItem.GetUnitText(model.Key));
                        compoundNonDefaultUnitList.Add(pair);
                    }
                }

                // A unit column is used only when units are to be shown and the material has at
                // least one unit.
                takeUnit = showMatUnits && (compoundNonDefaultUnitList != null && compoundNonDefaultUnitList.Count > 0);

                SegmentElementList = new ObservableCollection<object>();
                segmentModelList = SqlLiteDataRepository.SegmentService.GetSegmentByMatGuid(compoundMatGuid);

                if (segmentModelList != null && segmentModelList.Count > 0)
                {
                    foreach (Segment segmentModel in segmentModelList)
                    {
                        Headers.Add(segmentModel.NameLocale);
                        // Elements are looked up by material guid and segment id. A segment with
                        // no elements adds no column and no entry to segmentElementCollection.
                        segmentElementListModel = SqlLiteDataRepository.SegmentElementService.GetSegmentElementByMatSegGuid(compoundMatGuid, segmentModel.Id);
                        if (segmentElementListModel != null && segmentElementListModel.Count > 0)
                        {
                            // Kept in the same order as the columns in SegmentElementList, so the
                            // OK handler can find a column's elements by its index.
                            segmentElementCollection.Add(segmentElementListModel);
                            sections = new ObservableCollection<object>();
                            foreach (SegmentElement sgMent in segmentElementListModel)
                            {
                                // Columns show only the NameLocale texts, which is why OK matches
                                // on that text to recover the element.
                                sections.Add(sgMent.NameLocale);
                            }

                            SegmentElementList.Add(sections);
                        }
                    }
                }

                if (SegmentElementList != null && SegmentElementList.Count > 0)
                {
                    SegmentElementDataSource = new ObservableCollection<object>();
                    if (takeUnit)
                    {
                        // The unit column goes first, both in the headers and in the data source.
                        Headers.Insert(0, "Unit");
                        foreach (KeyValuePair<Enum.MaterialUnit, string> pair in compoundNonDefaultUnitList)
                        {
                            unitCollection.Add(pair.Value);
                        }

                        // The starting value is the middle entry: five units start at index 2, and
                        // four units also start at index 2.
                        selectedIndex = unitCollection.Count / 2;
                      _initSelectedElements.Add(unitCollection[selectedIndex]);
                        SegmentElementDataSource.Add(unitCollection);
                    }

                    foreach (var segmentModel in SegmentElementList)
                    {
                        if (segmentModel is ObservableCollection<object>)
                        {
                            ObservableCollection<object> oneObject = segmentModel as ObservableCollection<object>;
                            // The same middle rule applies to each segment column: three elements
                            // start at index 1, a single element at index 0.
                            selectedIndex = oneObject.Count / 2;
                            string currentItem = Convert.ToString(oneObject[selectedIndex]);
                            _initSelectedElements.Add(currentItem);
                        }
                        SegmentElementDataSource.Add(segmentModel);
                    }

                    this.SelectedSegmentElement = _initSelectedElements;



                }
            }
            catch (Exception)
            {
                throw;
            }
            #endregion
        }


        #region --- <select-event handler methods> ---

        /// <summary>
        /// Remembers the last selection change that carries a value, so the custom OK handler can
        /// use it; changes with a null new value are ignored.
        /// </summary>
        private void OnSelectionChangedHandler(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            if (e != null && e.NewValue != null)
                currentSelectionChangedEventArgs = e;
        }

        /// <summary>
        /// Resolves the current selection to a collection of column values and runs the OK logic
        /// with it. A collection from the last change is used as is, or SelectedSegmentElement when
        /// that collection is empty. A single value is wrapped in a one-item collection. With no
        /// change seen yet, SelectedItem is used in the same way. If nothing resolves,
        /// OnOkButtonClick is not raised.
        /// </summary>
        public void OnCustomOkButtonClickHandler(object sender, EventArgs e)
        {
            Collection<object> newValue = null;
            if (currentSelectionChangedEventArgs != null && currentSelectionChangedEventArgs.NewValue != null)
            {
                if (currentSelectionChangedEventArgs.NewValue is Collection<object>)
                {
                    newValue = currentSelectionChangedEventArgs.NewValue as Collection<object>;
                    if ((newValue == null || newValue.Count == 0) && SelectedSegmentElement.Count > 0)
                        newValue = SelectedSegmentElement;
                }
                else
                {
                    newValue = new Collection<object>() { currentSelectionChangedEventArgs.NewValue };
                }
            }
            else if (currentSelectionChangedEventArgs == null && this.SelectedItem != null)
            {
                if (this.SelectedItem is Collection<object>)
                    newValue = this.SelectedItem as Collection<object>;
                else if (this.SelectedItem is String)
                    newValue = new Collection<object>() { this.SelectedItem };
            }

            if (newValue != null)
                this.OnOkButtonClickHandler(newValue);
        }
        /// <summary>
        /// Handles the picker's own OK event: a collection value is passed through, a string is
        /// wrapped, and anything else becomes null.
        /// </summary>
        private void OnOkButtonClickHandler(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            OnOkButtonClickHandler(e.NewValue as Collection<object> ?? (e.NewValue is string ? new Collection<object>() { e.NewValue } : null));
        }

        private void OnSegmentColumnLoaded(object sender, ColumnLoadedEventArgs e)
        {
            e.ColumnWidth = ColumnWidth;
        }

        /// <summary>
        /// Keeps the total width between 300 and 900, starting from 150 per column. Seven columns
        /// would need 1050, so each gets 900 / 7 = 128 (integer division) and the control gets 896.
        /// One column needs only 150, so it is widened to 300. Two to six columns keep 150 each.
        /// </summary>
        private void CalculatePreferedColumnWidth()
        {
            if (SegmentElementDataSource == null || SegmentElementDataSource.Count == 0) return;

            int totalWidth = 0;
            int preferedColumnWidth = 0;
            int columnCount = SegmentElementDataSource.Count;
            totalWidth = columnCount * DefaultColumnWidth;

            if (totalWidth > MaxWidth)//Prefered width is more than allowed maximum width
            {
                preferedColumnWidth = (int)Math.Floor((double)(MaxWidth / columnCount));
                ColumnWidth = preferedColumnWidth;
            }
            else if (totalWidth < MinWidth)//Prefered width is less than allowed minimum width
            {
                ColumnWidth = MinWidth;
            }

            else
                ColumnWidth = DefaultColumnWidth;

            ControlWidth = columnCount * ColumnWidth;

        }

        /// <summary>
        /// Turns the selected names into a sub-material, a unit and a quantity, raises
        /// OnOkButtonClick and stores its answer in Result. A null selection skips the lookup, so
        /// the event receives a null item and Unit1.
        /// </summary>
        private void OnOkButtonClickHandler(Collection<object> NewValue)
        {
            string currentValue;
            Collection<object> selectedValues = null;
            List<Guid> foundElement = new List<Guid>();
            List<SegmentElement> currentElements;
            Material foundItem = null;
            int index = 0;
            string selectedUnitName = string.Empty;
            bool takingMatUnits = false;
            int skipCount = 0;



            if (NewValue != null && NewValue != null)
            {
                // Uses the same rule as LoadSegmentElementDataSource, so the column positions line
                // up with what was loaded.
                takingMatUnits = showMatUnits && (compoundNonDefaultUnitList != null && compoundNonDefaultUnitList.Count > 0);
                selectedValues = NewValue;
                for (index = 0; index < selectedValues.Count; index++)
                {
                    if (selectedValues[index] is string)
                    {
                        currentValue = selectedValues[index] as string;
                        if (index == 0 & takingMatUnits)
                        {
                            selectedUnitName = currentValue;
                        }
                        else
                        {
                            // Shifts past the unit column. With a unit column, picker column 2
                            // maps to segmentElementCollection[1]; without one, column 2 maps to
                            // [2].
                            if (takingMatUnits)
                                skipCount = index - 1;
                            else
                                skipCount = index;

                            currentElements = segmentElementCollection[skipCount];
                            // A name not found in its column adds no id, so the lookup may receive
                            // fewer ids than there are segment columns.
                            if (currentElements.Exists((SegmentElement model) => model.NameLocale == currentValue))
                            {
                                SegmentElement foundModel = currentElements.Where((SegmentElement model) => model.NameLocale == currentValue).First();
                                foundElement.Add(foundModel.Id);
                            }
                        }
                    }
                }

                // The repository resolves the parent guid plus the chosen element ids to a
                // sub-item; a null result leaves the unit at Unit1.
                foundItem = SqlLiteDataRepository.MaterialElementService.GetSubItemByParentAndElement(compoundMatGuid, foundElement);
            }

            Enum.MaterialUnit takingUnit = Enum.MaterialUnit.Unit1;
            if (foundItem != null)
            {
                // Unit priority is the unit column's chosen text first, then the preset
                // SelectedMatUnit when HasMatUnit is set, then the sub-item's own default unit.
                if (takingMatUnits)
                {
                    // The chosen text is matched against the display texts stored in
                    // compoundNonDefaultUnitList to recover its unit.
                    takingUnit = this.compoundNonDefaultUnitList.Find((model) => model.Value == selectedUnitName).Key;
                }
                else
                {
                    if(hasMatUnit)
                        takingUnit = this.selectedMatUnit;
                    else
                        takingUnit = ((foundItem != null) ? foundItem.GetActualDefaultUnit() : Enum.MaterialUnit.Unit1);
                }
            }
            //It raises the OnOkButtonClick event
           Result =this.OnOkButtonClick(foundItem, takingUnit, this.HasInitQty? this.initQty :1.0);
        }
        #endregion

    }
}
