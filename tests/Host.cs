using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using HalconDotNet;
using Kintai.VisionandPlc;
using ResultModel;
using VisionCore;
using Xunit;
using ZenviNo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's part: jobs, the picture an earlier step outputs, and the step added to a job.</summary>
internal static class Host
{
    internal const string ImageLink = "图像采集1.图像";
    private static int jobCount;
    private static string picture;

    /// <summary>
    /// A job, selected in the job tree, whose earlier step outputs a 640x480 picture: dark (30), with a
    /// light (220) band over columns 200 to 399 and rows 100 to 379.
    /// </summary>
    internal static Cthread Job(bool withImage = true)
    {
        var job = new Cthread("流程" + ++jobCount);
        if (withImage) job.Outputs[ImageLink] = new HImage(Picture());
        UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes.Add(job.jobName);
        return job;
    }

    private static string Picture()
    {
        if (picture != null) return picture;
        picture = Path.Combine(Path.GetTempPath(), "onedimension-band.png");
        using (var bitmap = new Bitmap(640, 480))
        using (var graphics = Graphics.FromImage(bitmap))
        using (var light = new SolidBrush(Color.FromArgb(220, 220, 220)))
        {
            graphics.Clear(Color.FromArgb(30, 30, 30));
            graphics.FillRectangle(light, 200, 100, 200, 280);
            bitmap.Save(picture, ImageFormat.Png);
        }
        return picture;
    }

    /// <summary>The settings form, then the step, as the host creates them.</summary>
    internal static Onedimension Step()
    {
        new UI_Onedimension();
        return new Onedimension();
    }

    internal static void Line(Onedimension step, double row1, double column1, double row2, double column2)
    {
        step.pointx = row1;
        step.pointy = column1;
        step.zpointx = row2;
        step.zpointy = column2;
        step.Overpoint();
    }

    internal static List<CommonResult> Run(Cthread job, Onedimension step)
    {
        Assert.True(step.ExeModule());
        return job.ResultsDic[step.ModuleParam.ModuleName];
    }

    /// <summary>Asserts the edges found, as row, column pairs, to within a pixel.</summary>
    internal static void Found(List<CommonResult> results, params double[] rowsAndColumns)
    {
        Assert.Equal(rowsAndColumns.Length / 2, results.Count);
        for (int i = 0; i < results.Count; i++)
        {
            Assert.Equal(rowsAndColumns[2 * i], results[i].Q_ROW, 1.0);
            Assert.Equal(rowsAndColumns[2 * i + 1], results[i].Q_COL, 1.0);
        }
    }

    /// <summary>What the platform's output window printed during the action.</summary>
    internal static string Said(Action action)
    {
        TextWriter console = Console.Out;
        var said = new StringWriter();
        Console.SetOut(said);
        try { action(); }
        finally { Console.SetOut(console); }
        return said.ToString();
    }

    internal static XYU Pose(double x, double y, double u) => new XYU { Point = new PointXY { X = x, Y = y }, U = u };
}
