using Pelbemex.GarleDor.Grids;
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor
{
    /// <summary>
    /// A session as one .clxp file: the port interfaces with their sensors, and the grid pages
    /// with their groups, tiles and graphs.
    /// </summary>
    [DataContract(Namespace = "http://www.pelbemex.co.uk")]
    public class PelbemexSaveObject
    {
        public PelbemexSaveObject(GridViewManager gridViewManager, ObservableCollection<PortInterface> portInterfaces)
        {
            this.GridViewManager = gridViewManager;
            this.PortInterfaces = portInterfaces;
        }

        /// <summary>
        /// Written first, so each sensor is written whole here and the tiles refer to it.
        /// </summary>
        [DataMember(Order = 0)]
        public ObservableCollection<PortInterface> PortInterfaces { get; set; }

        [DataMember(Order = 1)]
        public GridViewManager GridViewManager { get; set; }

        public void Save(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                CreateSerializer().WriteObject(stream, this);
            }
        }

        public static PelbemexSaveObject Load(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                return (PelbemexSaveObject)CreateSerializer().ReadObject(stream);
            }
        }

        /// <summary>
        /// The surrogate writes the view controls, and the known types are its surrogates, which
        /// stand where an element, a group or a series is held through an interface.
        /// </summary>
        private static DataContractSerializer CreateSerializer()
        {
            Type[] knownTypes =
            {
                typeof(SensorViewControlSurrogate), typeof(GroupViewControlSurrogate), typeof(GraphViewControlSurrogate), typeof(HeaderViewControlSurrogate)
            };
            return new DataContractSerializer(typeof(PelbemexSaveObject), knownTypes, int.MaxValue, false, false, new ViewControlSurrogate());
        }
    }
}
