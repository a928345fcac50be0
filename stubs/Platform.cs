// Stand-in for the vision platform (the host program) that loads this step: its jobs, its tool base
// class, its output window and job tree, its result types and its link and parameter controls.
// No registry serves it; it holds only what the step calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HalconDotNet;
using Kintai.VisionandPlc;
using ResultModel;
using ViewWindow;
using VisionCore;
using VisionCore.Component;

namespace VisionCore
{
    public enum DataType { HRegion, HXLD, HXLD_Array, Bool }

    public static class Solution
    {
        public static bool starfrom;
    }

    public static class Log
    {
        public static void SaveError(Exception ex) => Console.Error.WriteLine(ex);
    }

    /// <summary>A job: its steps' outputs by link name ("module.output") and their results.</summary>
    public class Cthread
    {
        private static readonly Dictionary<string, Cthread> jobs = new Dictionary<string, Cthread>();
        public string jobName;
        public Dictionary<string, object> Outputs = new Dictionary<string, object>();
        public Dictionary<string, List<CommonResult>> ResultsDic = new Dictionary<string, List<CommonResult>>();

        public Cthread(string name)
        {
            jobName = name;
            jobs[name] = this;
        }

        public static Cthread FindJobByName(string name) => jobs[name];

        /// <summary>The link name of the first image that a step of this job outputs.</summary>
        public string GetoneImage() => Outputs.FirstOrDefault(o => o.Value is HImage).Key;

        public object GeOutPutParamByName(string name, DataType type) => Outputs.TryGetValue(name, out object value) ? value : null;
    }
}

namespace VisionCore.Component
{
    [Serializable]
    public class ModuleParam
    {
        public int ProjectID;
        public string tooltype;
        public string ModuleName;
    }

    public class ImageWindowControl
    {
        public static readonly ImageWindowControl Instance = new ImageWindowControl();
        public HWindow_Final hwc_imageWindow = new HWindow_Final();
    }

    /// <summary>A step of a job. It is created in the job selected in the job tree.</summary>
    [Serializable]
    public abstract class ToolBase
    {
        private static int count;
        private readonly string jobName;
        public ModuleParam ModuleParam = new ModuleParam();
        public bool Runtool, Operatoolrun;
        public double toolA, toolX, toolY, toolPhi, Scalepix = 1;

        protected ToolBase()
        {
            jobName = UI_Tool.M_instance.jobView.SelectedNode.Text;
            ModuleParam.ModuleName = GetType().Name + ++count;
        }

        public abstract bool ExeModule();

        public Cthread GetJoeName() => Cthread.FindJobByName(jobName);

        public ImageWindowControl GetImageWindowControl() => ImageWindowControl.Instance;

        public void DelectOutput()
        {
            var outputs = GetJoeName().Outputs;
            foreach (string key in outputs.Keys.Where(k => k.StartsWith(ModuleParam.ModuleName + ".")).ToList())
                outputs.Remove(key);
        }

        public void AddOutPutParam(string name, string type, object value) => GetJoeName().Outputs[ModuleParam.ModuleName + "." + name] = value;
    }
}

namespace Kintai.VisionandPlc
{
    public class UI_Tool
    {
        public static UI_Tool M_instance = new UI_Tool();
        public TreeView jobView = new TreeView();
    }

    public class UI_Out
    {
        public static UI_Out M_instance = new UI_Out();
        public void Output(string message, Color color) => Console.WriteLine(message);
        public void OutputMsg(string message, Color color) => Console.WriteLine(message);
    }
}

namespace ResultModel
{
    [Serializable]
    public struct PointXY
    {
        public double X, Y;
    }

    /// <summary>A pose: a point and an angle.</summary>
    [Serializable]
    public class XYU
    {
        public PointXY Point;
        public double U;
    }

    public class CommonResult
    {
        public int ProjectId;
        public string Tooltype;
        public double Q_ROW, Q_COL, Distance;
    }

    public struct OneDimension
    {
        public double Row, Col, Amplitude, Distance;
    }

    public enum SortMode { Distance }
}

namespace VisionControls.Component
{
    public enum EControlType { TextBox, RadioButton }

    /// <summary>A parameter box: a number, or the link name of an earlier step's output.</summary>
    public class LinkControls : TextBox
    {
        public EControlType ControlType;
        public DataType DataType;
    }

    public class cCheckBox : CheckBox { }

    public class cComboBox : ComboBox { }

    public class cNumericUpDown : NumericUpDown
    {
        public new double Value
        {
            get => (double)base.Value;
            set => base.Value = (decimal)value;
        }
    }
}
