/*
 * Converts the grid's view controls, grid views, layouts and brushes to and from plain
 * data-contract surrogates so a DataContractSerializer can save and restore them.
 * GetDataContractType tells the serializer which surrogate contract stands in for each type.
 * GetObjectToSerialize copies a live object into that surrogate, and GetDeserializedObject builds
 * a new live object from it. Objects of types not matched pass through these three methods
 * unchanged.
 */
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Grids.Resolvers;
using System;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids
{
    /// <summary>
    /// The serialized form of a GridView holds only its resolver and size. The view's contents are
    /// recreated from these on load.
    /// </summary>
    [DataContract(Namespace = "http://www.sensorgrid.example", IsReference = true)]
    public class GridViewSurrogate
    {
        [DataMember(Order = 0)]
        public GridResolver Resolver { get; set; }

        [DataMember(Order = 1)]
        public int Rows { get; set; }

        [DataMember(Order = 2)]
        public int Columns { get; set; }
    }


    public class ViewControlSurrogate : IDataContractSurrogate
    {
        public object GetCustomDataToExport(Type clrType, Type dataContractType)
        {
            throw new NotImplementedException();
        }

        public object GetCustomDataToExport(System.Reflection.MemberInfo memberInfo, Type dataContractType)
        {
            throw new NotImplementedException();
        }

        public Type GetDataContractType(Type type)
        {
            // These checks are exact type matches, so subclasses of the listed controls are not
            // redirected. Only Brush is matched by assignability, which sends every brush type to
            // BrushSurrogate.
            if (type == typeof(SensorViewControl))
            {
                return typeof(SensorViewControlSurrogate);
            }
            if (type == typeof(HeaderViewControl))
            {
                return typeof(HeaderViewControlSurrogate);
            }
            if (type == typeof(GroupViewControl))
            {
                return typeof(GroupViewControlSurrogate);
            }
            if (type == typeof(GraphViewControl))
            {
                return typeof(GraphViewControlSurrogate);
            }

            if (type == typeof(GridView))
            {
                return typeof(GridViewSurrogate);
            }

            if (type == typeof(GridLayout))
            {
                return typeof(GridLayoutSurrogate);
            }

            if (typeof(Brush).IsAssignableFrom(type))
            {
                return typeof(BrushSurrogate);
            }

            return type;
        }

        public object GetDeserializedObject(object obj, Type targetType)
        {
            if (obj is SensorViewControlSurrogate)
            {
                var s = obj as SensorViewControlSurrogate;

                // The nested initializer sets IsAttached on the sensor object held by the new
                // control rather than assigning a new sensor.
                return new SensorViewControl(s.Sensor)
                {
                     Sensor={ IsAttached = true},
                    X = s.X,
                    Y = s.Y,
                    Columns = s.Columns,
                    Rows = s.Rows,
                    Colour = s.Colour,
                    SensorName = s.SensorName,
                    IsExpanded = s.IsExpanded,
                };
            }
            if (obj is HeaderViewControlSurrogate)
            {
                var s = obj as HeaderViewControlSurrogate;
                // Only position, size and group name are restored for a header.
                return new HeaderViewControl
                {
                    X = s.X,
                    Y = s.Y,
                    Columns = s.Columns,
                    Rows = s.Rows,
                    GroupName = s.GroupName,
                };
            }
            if (obj is GroupViewControlSurrogate)
            {
                var s = obj as GroupViewControlSurrogate;

                var g = new GroupViewControl();

                g.X = s.X;
                g.Y = s.Y;
                g.Columns = s.Columns;
                g.Rows = s.Rows;
                // Colour is stored as an index into darkColours, so the restored colour is
                // whatever entry that index selects.
                g.Colour = GraphViewControl.darkColours[s.ColourIdx];
                g.HeaderView = s.HeaderView;
                g.ExpandedGroupViewGrid = s.ExpandedGroupViewGrid;
                g.GroupViewGrid = s.GroupViewGrid;
                g.IsViewExpanded = s.IsViewExpanded;
                // Each sensor control is linked to the new group before being added, and an
                // expanded one is expanded again through the group. The property-change
                // notification is raised only after the loop, once all children are in place.
                foreach (var v in s.SensorViewControls) { 
                    v.ParentGroup = g;
                    g.SensorViewControls.Add(v);
                    if (v.IsExpanded)
                    {
                        g.ExpandGridElement(v);
                    }
                }
                g.RaisePropertyChanged("CurrentGroupViewGrid");

                return g;
            }
            if (obj is GraphViewControlSurrogate)
            {
                var s = obj as GraphViewControlSurrogate;
               return new GraphViewControl {
                    X = s.X,
                    Y = s.Y,
                    Columns = s.Columns,
                    Rows = s.Rows,
                    Colour = s.Colour,
                    SeriesRenderers = s.SeriesRenderers,
                    CurColour = s.CurColour,
                    TimeWindow = s.TimeWindow,
                    IsExpanded = s.IsExpanded
                };
            }
            if (obj is GridViewSurrogate)
            {
                var s = obj as GridViewSurrogate;
                // The view is created at the saved size and given the saved resolver before
                // Rebuild runs.
                var gv = new GridView(s.Columns, s.Rows);
                gv.Resolver = s.Resolver;
                gv.Rebuild();
                return gv;
            }
            if (obj is GridLayoutSurrogate)
            {
                var s = obj as GridLayoutSurrogate;
                var gl = new GridLayout(s.Columns, s.Rows);
                int i = 0;
                // The flat array is read row by row in the same order GetObjectToSerialize writes
                // it, so the running counter i puts each value back into its original cell.
                for (int y = 0; y < s.Rows; y++)
                {
                    for (int x = 0; x < s.Columns; x++)
                    {
                        gl.layout[x, y] = s.layout[i];
                        i++;
                    }
                }
                // elements is assigned as saved, alongside the rebuilt cell grid.
                gl.elements = s.elements;

                return gl;

            }
            if (obj is BrushSurrogate)
            {
                // The brush is recreated from its invariant string form, so only what that string
                // holds survives the round trip.
                return new BrushConverter().ConvertFromInvariantString((obj as BrushSurrogate).Colour);
            }
            return obj;
        }

        public void GetKnownCustomDataTypes(System.Collections.ObjectModel.Collection<Type> customDataTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each control surrogate copies position, size and the control's own settings.
        /// Reference-typed members such as Sensor, SensorViewControls and the group grids are
        /// assigned as references, not copied.
        /// </summary>
        public object GetObjectToSerialize(object obj, Type targetType)
        {
            if (obj is SensorViewControl)
            {
                var s = new SensorViewControlSurrogate();
                var t = obj as SensorViewControl;
                s.X = t.X;
                s.Y = t.Y;
                s.Rows = t.Rows;
                s.Columns = t.Columns;
                s.Colour = t.Colour;
                s.Sensor = t.Sensor;
                s.SensorName = t.SensorName;
                s.IsExpanded = t.IsExpanded;
                return s;
            }
            if (obj is HeaderViewControl)
            {
                var s = new HeaderViewControlSurrogate();
                var t = obj as HeaderViewControl;
                s.X = t.X;
                s.Y = t.Y;
                s.Rows = t.Rows;
                s.Columns = t.Columns;
                s.GroupName = t.GroupName;
                return s;
            }
            if (obj is GroupViewControl)
            {
                var s = new GroupViewControlSurrogate();
                var t = obj as GroupViewControl;
                s.X = t.X;
                s.Y = t.Y;
                s.Rows = t.Rows;
                s.Columns = t.Columns;
                // A colour not in darkColours makes IndexOf return -1, which is stored as 0. Such
                // a group comes back with the first dark colour.
                s.ColourIdx = GraphViewControl.darkColours.IndexOf(t.Colour);
                if (s.ColourIdx < 0)
                {
                    s.ColourIdx = 0;
                }
                
                s.SensorViewControls = t.SensorViewControls;
                s.HeaderView = t.HeaderView;
                s.ExpandedGroupViewGrid = t.ExpandedGroupViewGrid;
                s.GroupViewGrid = t.GroupViewGrid;
                s.IsViewExpanded = t.IsViewExpanded;
                return s;
            }
            if (obj is GraphViewControl)
            {
                var s = new GraphViewControlSurrogate();
                var t = obj as GraphViewControl;
                s.X = t.X;
                s.Y = t.Y;
                s.Rows = t.Rows;
                s.Columns = t.Columns;
                s.Colour = t.Colour;
                s.SeriesRenderers = t.SeriesRenderers;
                s.CurColour = t.CurColour;
                s.TimeWindow = t.TimeWindow;
                s.IsExpanded = t.IsExpanded;

                return s;
            }
            if (obj is GridView)
            {
                return (obj as GridView).GetSurrogate();
            }
            if (obj is GridLayout)
            {
                var t = obj as GridLayout;
                // GetLength(0) is the x extent and GetLength(1) the y extent, matching the
                // layout[x, y] indexing used below.
                var s = new GridLayoutSurrogate(t.layout.GetLength(0), t.layout.GetLength(1));
                for (int y = 0; y < s.Rows; y++)
                {
                    for (int x = 0; x < s.Columns; x++)
                    {
                        // Cells are flattened row-major. With 3 columns and 2 rows, cell x=1, y=1
                        // goes to index 1*3+1 = 4.
                        s.layout[y * s.Columns + x] = t.layout[x, y];
                    }
                }
                s.elements = t.elements;

                return s;
            } 
            if (obj is Brush)
            {
                // The brush is saved as the invariant string BrushConverter produces for it.
                return new BrushSurrogate { Colour = new BrushConverter().ConvertToInvariantString(obj) };
            }
                return obj;
        }

        public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
        {
            throw new NotImplementedException();
        }

        public System.CodeDom.CodeTypeDeclaration ProcessImportedType(System.CodeDom.CodeTypeDeclaration typeDeclaration, System.CodeDom.CodeCompileUnit compileUnit)
        {
            throw new NotImplementedException();
        }

        

        
    }
}
