/*
 * Keeps an ordered list of GridViews that share one width and height, and tracks which of them is
 * shown. It places, moves and removes grid elements across the views, adds a view when none has
 * room, and drops a trailing empty one after a move. Collection-changed handlers keep each view's
 * ParentGridViewManager in step with the list, and group controls added to the sensor-group
 * surrogate are placed as they arrive. Edit mode, user name and access level live on the main
 * window, and RegisterEventHandlers relays their changes as this class's own property
 * notifications.
 */
using Pelbemex.GarleDor.Dialogs;
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Grids.Resolvers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace Pelbemex.GarleDor.Grids
{
    [DataContract(Namespace = "http://schemas.example", IsReference = true)]
    public class GridViewManager : INotifyPropertyChanged
    {
        private ObservableCollection<GridView> gridViews;

        /// <summary>
        /// The getter creates an empty, hooked list on first use. The setter moves the handler from
        /// the old list to the new one and claims every view already in it, because items present
        /// before hooking raise no CollectionChanged.
        /// </summary>
        [DataMember(Order = 0)]
        public ObservableCollection<GridView> GridViews {
            get
            {
                if (this.gridViews == null) {
                    this.gridViews = new ObservableCollection<GridView>();
                    this.gridViews.CollectionChanged += GridViews_CollectionChanged;

                }
                return this.gridViews;
            }
            set
            {
                if (this.gridViews != null) {
                    this.gridViews.CollectionChanged -= GridViews_CollectionChanged;
                }
                this.gridViews = value;
                foreach (GridView view in this.gridViews)
                {
                    view.ParentGridViewManager = this;
                }
                this.gridViews.CollectionChanged += GridViews_CollectionChanged;
            }
        }

        private Pelbemex.GarleDor.Grids.Elements.SensorGroupManagerSurrogate sgms;

        /// <summary>
        /// Follows the same lazy-create and rehook pattern as GridViews, but on the SensorGroups
        /// collection, whose additions are routed to SensorGroups_CollectionChanged for placement.
        /// </summary>
        [DataMember(Order = 1)]
        public Pelbemex.GarleDor.Grids.Elements.SensorGroupManagerSurrogate SGMS
        {
            get
            {
                if (this.sgms == null)
                {
                    this.sgms = new Pelbemex.GarleDor.Grids.Elements.SensorGroupManagerSurrogate();
                    this.sgms.SensorGroups.CollectionChanged += this.SensorGroups_CollectionChanged;
                }
                return this.sgms;
            }
            set
            {
                if (this.sgms != null)
                {
                    this.sgms.SensorGroups.CollectionChanged -= this.SensorGroups_CollectionChanged;
                }
                this.sgms = value;
                this.sgms.SensorGroups.CollectionChanged += this.SensorGroups_CollectionChanged;
            }
        }

        /// <summary>
        /// Indexes GridViews directly, so it throws while the list is empty.
        /// </summary>
        public GridView CurrentView {
            get { return this.GridViews[this.CurrentViewIndex]; }
        }
        public int ViewCount
        {
            get
            {
                if (this.GridViews == null)
                {
                    return 0;
                }
                else
                {
                    return this.GridViews.Count();
                }
            }
        }

        private int currentViewIndex;

        /// <summary>
        /// An index outside 0 to ViewCount - 1 throws IndexOutOfRangeException and leaves the value
        /// unchanged; NextView and PreviousView rely on that throw to find the ends. Because the
        /// check uses ViewCount, an index is accepted only once GridViews holds that many views.
        /// </summary>
        [DataMember(Order = 1)]
        public int CurrentViewIndex {
            get { return this.currentViewIndex; }
            set
            {
                if (value >= 0 && value < this.ViewCount)
                {
                    this.currentViewIndex = value;
                    this.RaisePropertyChanged("CurrentView");
                    this.RaisePropertyChanged("CurrentViewNo");
                }
                else
                {
                    throw new IndexOutOfRangeException("The specified view index is out of range: " + value);
                }
            }
        }

        /// <summary>
        /// Gives the one-based form of the index for display, so index 0 shows as 1. Assignments
        /// are ignored.
        /// </summary>
        public int CurrentViewNo
        {
            get { return this.currentViewIndex + 1; }
            set {  }
        }

        private int width = 4;
        private int height = 4;

        /// <summary>
        /// A new command object is built on every read, with no access level passed, while the
        /// add-graph and edit-mode commands are cached.
        /// </summary>
        public ICommand NextViewCommand
        {
            get {
                return new UserAccessRelayCommand(new Action(NextView));
            }
        }

        public ICommand PreviousViewCommand
        {
            get
            {
                return new UserAccessRelayCommand(new Action(PreviousView));
            }
        }

        /// <summary>
        /// Read live from the main window; change notices arrive through the handlers hooked in
        /// RegisterEventHandlers.
        /// </summary>
        public string CurrentUsername
        {
            get
            {
                return (System.Windows.Application.Current.MainWindow as MainWindow).CurrentUsername;
            }
        }

        public UserManager.AccessLevels CurrentAccessLevel
        {
            get
            {
                return (System.Windows.Application.Current.MainWindow as MainWindow).CurrentAccessLevel;
            }
        }

        private ICommand addGraphCommand;

        /// <summary>
        /// Built once and kept, with the Technician access level.
        /// </summary>
        public ICommand AddGraphCommand
        {
            get
            {
                if (addGraphCommand == null)
                {
                    addGraphCommand = new UserAccessRelayCommand(new Action(AddGraph), UserManager.AccessLevels.Technician);
                }
                return addGraphCommand;
            }
        }

        private ICommand toggleEditModeCommand;

        public ICommand ToggleEditModeCommand
        {
            get
            {
                if (toggleEditModeCommand == null)
                {
                    toggleEditModeCommand = new UserAccessRelayCommand(new Action(ToggleEditMode), UserManager.AccessLevels.Technician);
                }
                return toggleEditModeCommand;
            }
        }

        public void ToggleEditMode()
        {
            EditMode = !this.EditMode;
        }

        private bool editMode;

        /// <summary>
        /// Reads and writes the main window's flag. A set is applied only while the current access
        /// level compares at or below Technician; otherwise it is dropped without error or notice.
        /// </summary>
        public bool EditMode
        {
            get { return (System.Windows.Application.Current.MainWindow as MainWindow).EditMode; }
            set {
                if ((System.Windows.Application.Current.MainWindow as MainWindow).CurrentAccessLevel <= UserManager.AccessLevels.Technician)
                {
                    (System.Windows.Application.Current.MainWindow as MainWindow).EditMode = value;
                    RaisePropertyChanged("EditMode");
                }
            }
        }

        /// <summary>
        /// Hooks the main window's edit-mode, user-name and access-level events so that bindings to
        /// EditMode, CurrentUsername and CurrentAccessLevel refresh. The constructor calls it last.
        /// </summary>
        public void RegisterEventHandlers()
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).EditModeChanged += GridViewManager_EditModeChanged;
            (System.Windows.Application.Current.MainWindow as MainWindow).CurrentUsernameChanged += GridViewManager_CurrentUsernameChanged;
            (System.Windows.Application.Current.MainWindow as MainWindow).CurrentAccessLevelChanged += GridViewManager_CurrentAccessLevelChanged;
        }

        private void GridViewManager_CurrentAccessLevelChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged("CurrentAccessLevel");
        }



        [DataMember]
        public int Width
        {
            get { return this.width; }
            // Each view gets the new column count and is re-solved. If a view can't be solved, or
            // solving throws, that view and the views before it get the stored width back and the
            // stored width stays unchanged.
            set
            {
                foreach (GridView view in GridViews)
                {
                    int lastCol = view.Columns;
                    view.Columns = value;

                    try
                    {
                        if (!view.Resolver.SolveClean())
                        {
                            // A false result is turned into an exception so that both kinds of
                            // failure share the rollback in the catch block.
                            throw new Exception("Can't solve layout for width: " + value);
                        }
                    }
                    catch (Exception)
                    {
                        view.Columns = lastCol;
                        // TakeWhile stops at the failing view. With three views where the second
                        // can't be solved, only the first is reset and re-solved, and the third is
                        // never touched.
                        foreach (GridView solved in GridViews.TakeWhile(v => v != view))
                        {
                            solved.Columns = this.width;
                            solved.Resolver.SolveClean();
                        }
                        return;
                    }

                }
                this.width = value;
            }
        }
        [DataMember]
        public int Height
        {
            get { return this.height; }
            set
            {
                foreach (GridView view in GridViews)
                {
                    int lastRow = view.Rows;
                    view.Rows = value;

                    try
                    {
                        // The Rows setter has already run SolveClean and discarded its result, so
                        // this second call supplies the success flag.
                        if (!view.Resolver.SolveClean())
                        {
                            throw new Exception("Can't solve layout for height: " + value);
                        }
                    }
                    catch (Exception)
                    {
                        view.Rows = lastRow;
                        // Setting Rows re-solves the view.
                        foreach (GridView solved in GridViews.TakeWhile(v => v != view))
                        {
                            solved.Rows = this.height;
                        }
                        return;
                    }
                }
                this.height = value;
            }
        }

        /// <summary>
        /// Width and Height are set while GridViews is still empty, so their loops do nothing and
        /// only store the values. The first view is then built from those sizes, columns first, and
        /// given a StaticGridResolver.
        /// </summary>
        public GridViewManager(int w, int h)
        {
            GridViews = new ObservableCollection<GridView>();

            GridViews.CollectionChanged += GridViews_CollectionChanged;
            this.SGMS = new SensorGroupManagerSurrogate();

            this.Width = w;
            this.Height = h;

            GridView view = new GridView(this.Width, this.Height);
            view.Resolver = new StaticGridResolver(view);
            this.GridViews.Add(view);

            RegisterEventHandlers();
        }

        private void GridViewManager_CurrentUsernameChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("CurrentUsername");
        }

        private void GridViewManager_EditModeChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("EditMode");
        }

        /// <summary>
        /// Only additions are handled, and among them only group controls. Each one goes through
        /// MoveGridElement with no destination, which places it if it has no view yet.
        /// </summary>
        private void SensorGroups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(e.NewItems != null)
            {
                foreach (ISensorGroup sg in e.NewItems)
                {
                    if (sg is GroupViewControl)
                    {
                        MoveGridElement(sg as GroupViewControl, null);
                    }
                }
            }
        }

        /// <summary>
        /// FindFreeSpace returns a slot, or -1 for none, and GetX and GetY turn that slot into a
        /// column and row. The other views are searched only when the current view has no free
        /// slot. If it has one but SolveFor fails, the element goes straight to a new view.
        /// </summary>
        public void PlaceGridElement(IGridElement ge)
        {
            int slot = CurrentView.Resolver.GridLayout.FindFreeSpace(ge.Columns, ge.Rows);
            if (slot != -1)
            {
                if (CurrentView.Resolver.SolveFor(ge, CurrentView.Resolver.GridLayout.GetX(slot), CurrentView.Resolver.GridLayout.GetY(slot), ge.Columns, ge.Rows))
                {
                    CurrentView.AddGridElement(ge);
                    return;
                }
            }
            else
            {
                // Look for another view
                foreach (GridView gv in GridViews)
                {
                    slot = gv.Resolver.GridLayout.FindFreeSpace(ge.Columns, ge.Rows);
                    if (slot != -1 && gv.Resolver.SolveFor(ge, gv.Resolver.GridLayout.GetX(slot), gv.Resolver.GridLayout.GetY(slot), ge.Columns, ge.Rows))
                    {
                        gv.AddGridElement(ge);
                        return;
                    }
                }
            }

            // Add new grid view
            GridView newView = new GridView(this.Width, this.Height);
            // The fallback view gets its resolver through the GridView property, places the
            // element at its top-left cell and is appended last. The current index does not move
            // to it.
            StaticGridResolver staticResolver = new StaticGridResolver();
            staticResolver.GridView = newView;
            newView.Resolver = staticResolver;
            newView.Resolver.SolveFor(ge, 0, 0, ge.Columns, ge.Rows);
            newView.AddGridElement(ge);
            GridViews.Add(newView);
        }

        /// <summary>
        /// A null destination places an unparented element, or detaches an element that already has
        /// a view. Returns false when the destination has no free space or can't be solved there;
        /// the element then stays where it was.
        /// </summary>
        public bool MoveGridElement(IGridElement ge, GridView destination)
        {
            // An element with no parent and a non-null destination is left as it is, and true is
            // returned.
            if (ge.ParentGridView == null)
            {
                if (destination == null)
                {
                    this.PlaceGridElement(ge);
                }
            }
            else
            {
                if(destination == null)
                {
                    // A null destination detaches the element, taking it out of its view's
                    // children and layout.
                    ge.ParentGridView.RemoveGridElement(ge);                   
                    return true;
                }

                GridLayout destinationLayout = destination.Resolver.GridLayout;

                int slot;
                if ((slot = destinationLayout.FindFreeSpace(ge.Columns, ge.Rows)) != -1)
                {
                    ge.ParentGridView.RemoveGridElement(ge);
                    if (!destination.Resolver.SolveFor(ge, destinationLayout.GetX(slot), destinationLayout.GetY(slot), ge.Columns, ge.Rows))
                    {
                        // RemoveGridElement leaves ParentGridView set, so the element goes back there.
                        ge.ParentGridView.Resolver.SolveFor(ge, ge.X, ge.Y, ge.Columns, ge.Rows);
                        ge.ParentGridView.AddGridElement(ge);
                        return false;
                    }
                    destination.AddGridElement(ge);

                    // After a successful move, one trailing view is dropped only when both the
                    // last view and the one before it are empty: child counts 3, 0, 0 become 3, 0,
                    // while 3, 0 is left alone. The current index is then pulled back if it points
                    // past the end.
                    if (GridViews.Count > 1)
                    {
                        int chLast = GridViews.Last().Children.Count;
                        int chBeforeLast = GridViews[GridViews.Count - 2].Children.Count;

                        if (chLast == 0 && chBeforeLast == 0)
                        {
                            GridViews.Remove(GridViews.Last());
                            if (this.CurrentViewIndex >= this.ViewCount)
                            {
                                this.CurrentViewIndex = this.ViewCount - 1;
                            }
                        }
                    }


                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps ParentGridViewManager in step with membership: added views point at this manager
        /// and removed ones at null. ViewCount is announced on every change.
        /// </summary>
        private void GridViews_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Object o in e.NewItems)
                {
                    ((GridView)o).ParentGridViewManager = this;
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object o in e.OldItems)
                {
                    ((GridView)o).ParentGridViewManager = null;
                }
            }

            this.RaisePropertyChanged("ViewCount");
        }

        /// <summary>
        /// Searches the views' actual children instead of reading the element's ParentGridView, and
        /// returns the first view holding the element, or null.
        /// </summary>
        public GridView FindParentGridView(IGridElement ge)
        {
            foreach (GridView gv in GridViews)
            {
                if (gv.Children.Contains(ge as System.Windows.UIElement))
                {
                    return gv;
                }
            }
            return null;
        }

        /// <summary>
        /// Advancing past the last view throws in the CurrentViewIndex setter; a new view is then
        /// appended and shown only if the last view has children. With two views, index 1 and a
        /// non-empty second view, a third view is added and the index becomes 2. If the second view
        /// is empty, nothing changes.
        /// </summary>
        public void NextView()
        {
            try
            {
                this.CurrentViewIndex++;
            }
            catch (IndexOutOfRangeException)
            {
                if (CurrentView.Children.Count != 0)
                {
                    GridView gridView = new GridView(Width, Height);
                    gridView.Resolver = new StaticGridResolver(gridView);
                    this.GridViews.Add(gridView);
                    this.CurrentViewIndex++;
                }
            }
            
        }
        /// <summary>
        /// At the first view the setter throws and the exception is swallowed, so the index stays
        /// at 0.
        /// </summary>
        public void PreviousView()
        {
            try
            {
                this.CurrentViewIndex--;
            }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// The loaded session replaces this manager in the tile view.
        /// </summary>
        public void OpenConfig()
        {
            CustomFileDialog dialog = new CustomFileDialog(CustomFileDialog.DialogType.Open, ".clxp");
            if ((System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(dialog) == true)
            {
                // The dialog accepted this file, the name it holds with the ".clxp" extension.
                (System.Windows.Application.Current.MainWindow as MainWindow).LoadPelbemexSaveObject(Path.ChangeExtension(Path.Combine(dialog.CurrentPath, dialog.CurrentFileName), ".clxp"));
            }
        }
        /// <summary>
        /// Like OpenConfig, combines the chosen folder and name and forces the extension, so
        /// "plant" and "plant.txt" both save as "plant.clxp".
        /// </summary>
        public void SaveConfig()
        {
            CustomFileDialog dialog = new CustomFileDialog(CustomFileDialog.DialogType.Save, ".clxp");
            if ((System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(dialog) == true)
            {
                (System.Windows.Application.Current.MainWindow as MainWindow).SavePelbemexSaveObject(Path.ChangeExtension(Path.Combine(dialog.CurrentPath, dialog.CurrentFileName), ".clxp"));
            }
        }

        // Elements
        public void AddGraph()
        {
            // A new graph has no parent, so it goes through PlaceGridElement. The view it lands
            // in, possibly a freshly appended one, then becomes the current view.
            GraphViewControl graph = new GraphViewControl();
            MoveGridElement(graph, null);
            GridView gv = FindParentGridView(graph);
            if (gv != null)
            {
                int index = GridViews.IndexOf(gv);
                if(index != -1)
                {
                    this.CurrentViewIndex = index;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }


    }

}
