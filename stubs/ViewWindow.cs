// Stand-in for the ViewWindow control (a HALCON display window with ROIs), which no registry serves.
// It stands for a renderer and draws nothing: it keeps the image and the objects, with their
// colours, shown since the last clear, and the line ROIs that genLine makes.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HalconDotNet;

namespace ViewWindow
{
    public class HWindow_Final : UserControl
    {
        public Model.ViewWindow viewWindow = new Model.ViewWindow();
        public HImage Image;
        public readonly List<(HObject Obj, string Color)> Shown = new List<(HObject, string)>();

        public void ClearWindow()
        {
            Image = null;
            Shown.Clear();
        }

        public void HobjectToHimage(HImage image)
        {
            Image = image;
            Shown.Clear();
        }

        public void DispObj(HObject obj, string color) => Shown.Add((new HObject(obj), color));
    }
}

namespace ViewWindow.Model
{
    [Serializable]
    public class ROI
    {
        private readonly HTuple data;

        public ROI(HTuple data) { this.data = data; }

        /// <summary>A line ROI's data: row1, column1, row2, column2.</summary>
        public HTuple getModelData() => data;
    }

    public class ViewWindow
    {
        public void genLine(double beginRow, double beginCol, double endRow, double endCol, ref List<ROI> rois)
        {
            rois.Add(new ROI(new HTuple(new[] { beginRow, beginCol, endRow, endCol })));
        }

        public void notDisplayRoi() { }
    }
}
