using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using HalconDotNet;
using ResultModel;
using Xunit;
using ZenviNo;

public class OnedimensionTests
{
    [Fact]
    public void AddingTheStepLinksTheJobsImageAndDrawsItsDefaultLine()
    {
        Host.Job();
        var step = Host.Step();

        Assert.Equal(Host.ImageLink, step.Linkstring);
        Assert.Equal(Host.ImageLink, UI_Onedimension.Instance.linkControls1.Text);
        // 640 x 480: from (width / 20, height / 20) to (width / 20, height / 2).
        HTuple line = step.L_regions.Single().getModelData();
        Assert.Equal(new double[] { 32, 24, 32, 240 }, Enumerable.Range(0, 4).Select(i => line[i].D));
        Assert.Same(step.L_regions, UI_Onedimension.Instance.regions);
    }

    [Fact]
    public void RunningFindsTheEdgesUnderTheLine()
    {
        var job = Host.Job();
        var step = Host.Step();
        Host.Line(step, 240, 100, 240, 500);

        var results = Host.Run(job, step);

        Host.Found(results, 240, 199.5, 240, 399.5);
        // Distance from the image centre (240, 320).
        Assert.Equal(120.5, results[0].Distance, 1.0);
        Assert.Equal(79.5, results[1].Distance, 1.0);
        var table = UI_Onedimension.Instance.dgv_matchResult.Rows;
        Assert.Equal(2, table.Count);
        Assert.Equal(1, table[0].Cells[0].Value);
        Assert.Equal(results[1].Q_COL, (double)table[1].Cells[2].Value);
        Assert.True((double)table[0].Cells[3].Value > 0 && (double)table[1].Cells[3].Value < 0);
        Assert.Equal(200, (double)table[0].Cells[4].Value, 1.0);
        Assert.Null(table[1].Cells[4].Value);
        var name = step.ModuleParam.ModuleName;
        Assert.Equal(true, job.Outputs[name + ".模块运行状态"]);
        var crosses = (List<HXLD>)job.Outputs[name + ".结果点"];
        Assert.Equal(2, crosses.Count);
        Assert.Equal(199.5, crosses[0].Geometry[0].Where((v, i) => i % 2 == 1).Average(), 1.0);
    }

    [Fact]
    public void PolarityAndEdgeSelectionChooseTheEdges()
    {
        var job = Host.Job();
        var step = Host.Step();
        Host.Line(step, 240, 100, 240, 500);

        step.polarity = "positive";
        Host.Found(Host.Run(job, step), 240, 199.5);
        step.polarity = "negative";
        Host.Found(Host.Run(job, step), 240, 399.5);
        step.polarity = "all";
        step.edgeSelect = "first";
        Host.Found(Host.Run(job, step), 240, 199.5);
        step.edgeSelect = "last";
        Host.Found(Host.Run(job, step), 240, 399.5);
        // Drawn the other way, the line meets the light band's right side first.
        step.edgeSelect = "first";
        Host.Line(step, 240, 500, 240, 100);
        Host.Found(Host.Run(job, step), 240, 399.5);
    }

    [Fact]
    public void WithoutAnImageTheRunFails()
    {
        var job = Host.Job(withImage: false);
        var step = Host.Step();

        bool ran = true;
        Assert.Contains("无图像输入", Host.Said(() => ran = step.ExeModule()));
        Assert.False(ran);
    }
}
