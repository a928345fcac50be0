// The host's part, and no more: a job whose earlier step outputs the picture named on the command
// line, the 一维测量 step added to that job, its settings form, then a run of the step.
using System;
using System.Windows.Forms;
using HalconDotNet;
using Kintai.VisionandPlc;
using VisionCore;
using ZenviNo;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var job = new Cthread("流程1");
        job.Outputs["图像采集1.图像"] = new HImage(args[0]);
        UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes.Add(job.jobName);

        var form = new UI_Onedimension();
        var step = new Onedimension();
        form.tool = step;
        form.ShowDialog();

        step.ExeModule();
        foreach (var result in job.ResultsDic[step.ModuleParam.ModuleName])
            Console.WriteLine($"row {result.Q_ROW}  column {result.Q_COL}  distance to centre {result.Distance:F3}");
    }
}
