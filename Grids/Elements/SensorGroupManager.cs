/*
 * Keeps the program-wide list of sensor groups in static state and moves sensor view controls
 * between them. A control with no group goes to the requested group, or else to the first group
 * named DefaultGroupName, which is created on demand with the next colour from a rotating index.
 * Moving a grouped control to a null destination detaches it and also drops its series renderers
 * from graphs, and any group left empty is removed from the list. Lookups scan every group's
 * controls in list order. SensorGroupManagerSurrogate exposes the same static list and colour
 * index as instance members so a data contract serializer can save and restore them.
 */
using Pelbemex.GarleDor.Hardware.Sensors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    public class SensorGroupManager
    {
        public const string DefaultGroupName = "New Group";

        /// <summary>
        /// Shared by every caller in the program; deserializing SensorGroupManagerSurrogate
        /// replaces this collection instance rather than refilling it.
        /// </summary>
        [DataMember]
        public static ObservableCollection<ISensorGroup> SensorGroups { get; set;} = new ObservableCollection<ISensorGroup>();
        /// <summary>
        /// Index into GraphViewControl.darkColours for the next new group; CreateNewGroup advances
        /// it and wraps it back to 0.
        /// </summary>
        public static int CurColour { get; set; } = 0;

        public static void MoveSensorView(SensorViewControl svc, ISensorGroup destination)
        {
            if (svc == null)
                throw new ArgumentNullException("No SensorViewControl to move!");

            // Membership is judged by scanning the group lists, not by svc.ParentGroup. An
            // ungrouped control is only added, and a null destination then means the default
            // group.
            if (FindParentGroup(svc) == null)
            {
                if (destination == null)
                    addSensorViewControl(svc, GetDefaultGroup());
                else
                    addSensorViewControl(svc, destination);
                return;
            }

            // For a grouped control a null destination means removal. The parent group must be a
            // GroupViewControl so the grid view manager can be reached, and in every grid view
            // each graph drops the first renderer whose TemperatureSeries is this control before
            // the control leaves its group.
            if(destination == null)
            {
                GridViewManager gvm = (svc.ParentGroup as GroupViewControl).ParentGridView.ParentGridViewManager;

                SeriesRenderer r = null;
                foreach(GridView gv in gvm.GridViews)
                {
                    foreach(IGridElement ie in gv.Children)
                    {
                        if (ie is GraphViewControl)
                        {
                            GraphViewControl gvc = ie as GraphViewControl;
                            foreach (SeriesRenderer sr in gvc.SeriesRenderers)
                            {
                                if(sr.TemperatureSeries == svc)
                                {
                                    r = sr;
                                    break;
                                }
                            }

                            // r is reset after each graph so the search starts fresh for the next
                            // one.
                            if(r != null)
                            {
                                gvc.SeriesRenderers.Remove(r);
                                r = null;
                            }
                        }
                    }
                }

                removeSensorViewControl(svc);
                return;
            }


            // Moving to the current group does nothing; otherwise removal runs first, which can
            // delete the old group if it empties.
            if (destination != FindParentGroup(svc))
            { 
                removeSensorViewControl(svc);
                addSensorViewControl(svc, destination);
            }
        }

        /// <summary>
        /// Returns the first group whose list contains source, or null when it is in none.
        /// </summary>
        public static ISensorGroup FindParentGroup(SensorViewControl source)
        {
            foreach (ISensorGroup sg in SensorGroups)
            {
                foreach (SensorViewControl svc in sg.SensorViewControls)
                {
                    if (svc == source)
                        return sg;
                }
            }
            return null;
        }

        /// <summary>
        /// Only GroupViewControl groups have a header, so other ISensorGroup kinds are never
        /// matched.
        /// </summary>
        public static ISensorGroup FindParentGroup(HeaderViewControl source)
        {
            foreach (ISensorGroup sg in SensorGroups)
            {
                if (sg is GroupViewControl)
                {
                    if ((sg as GroupViewControl).HeaderView == source)
                    {
                        return sg;
                    }
                }
            }
            return null;
        }

        private static void addSensorViewControl(SensorViewControl svc, ISensorGroup parent)
        {
            parent.SensorViewControls.Add(svc);
            svc.ParentGroup = parent;
        }

        /// <summary>
        /// Requires svc.ParentGroup to be set. A group emptied by this removal is taken out of
        /// SensorGroups, and the control is left with no parent.
        /// </summary>
        private static void removeSensorViewControl(SensorViewControl svc)
        {
            ISensorGroup parent = svc.ParentGroup;
            parent.SensorViewControls.Remove(svc);

            if(parent.SensorViewControls.Count == 0)
                SensorGroups.Remove(svc.ParentGroup);

            svc.ParentGroup = null;
        }

        /// <summary>
        /// Matches by name, so once the default group is renamed it is no longer found and the next
        /// call makes a new one.
        /// </summary>
        public static ISensorGroup GetDefaultGroup()
        {
            foreach (ISensorGroup sg in SensorGroups)
            {
                if (sg.GroupName == DefaultGroupName)
                    return sg;
            }

            return CreateNewGroup();
        }

        /// <summary>
        /// New groups start as one column by two rows named DefaultGroupName. With four dark
        /// colours and CurColour at 3, the group gets colour 3 and CurColour wraps to 0.
        /// </summary>
        public static GroupViewControl CreateNewGroup()
        {
            GroupViewControl gvc = new GroupViewControl();
            gvc.GroupName = DefaultGroupName;
            gvc.Columns = 1;
            gvc.Rows = 2;
            gvc.Colour = GraphViewControl.darkColours[CurColour];
            CurColour++;
            CurColour %= GraphViewControl.darkColours.Count;

            SensorGroups.Add(gvc);
            return gvc;
        }

        /// <summary>
        /// Halves each channel with truncation and sets full opacity, ignoring the input alpha:
        /// (200, 100, 51) becomes (100, 50, 25) with alpha 255.
        /// </summary>
        public static Color GetDarkShade(Color c)
        {
            return new Color { R = (byte)((double)c.R / 2), G = (byte)((double)c.G / 2), B = (byte)((double)c.B / 2), A = (byte)(255) };
        }

        public static SensorViewControl FindSensorViewControl(Sensor s)
        {
            
            foreach (ISensorGroup isg in SensorGroups)
            {
                foreach (SensorViewControl svc in isg.SensorViewControls)
                {
                    if (svc.Sensor == s)
                       return svc; 
                }
            }

            return null;
        }

        /// <summary>
        /// Adds one entry per control across all groups in list order, so a sensor shown by two
        /// controls appears twice.
        /// </summary>
        public static List<Sensor> GetAllSensors()
        {
            List<Sensor> sensorList = new List<Sensor>();
            foreach (ISensorGroup isg in SensorGroups)
            {
                foreach (SensorViewControl svc in isg.SensorViewControls)
                {
                    sensorList.Add(svc.Sensor);
                }
            }

            return sensorList;
        }
    }

    /// <summary>
    /// The instance properties forward to the static state, so serializing reads the current groups
    /// and colour index, and deserializing replaces them for the whole program.
    /// </summary>
    [DataContract(Namespace = "http://www.pelbemex.co.uk",IsReference=true)]
    public class SensorGroupManagerSurrogate
    {
        [DataMember]
        public ObservableCollection<ISensorGroup> SensorGroups { get { return SensorGroupManager.SensorGroups; } set { SensorGroupManager.SensorGroups = value; } }

        [DataMember]
        public int CurColour { get { return SensorGroupManager.CurColour; } set { SensorGroupManager.CurColour = value; } }
    }
}
