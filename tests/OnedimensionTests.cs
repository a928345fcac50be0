/*
 * Tests for the one-dimensional edge-measuring step. Each test builds a job and a step through
 * Host, sets a measuring line, runs the step and checks the edge points it finds. The checks cover
 * the step's result list, the form's result table and the job's output dictionary. With the line
 * from (240, 100) to (240, 500), every run finds light-band edges at columns 199.5 and 399.5. The
 * tests vary polarity, edge selection, linked poses, caliper rotation and serialization.
 */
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
        // Adding the step links it to the job's image at once, so both the step and the form show
        // the same link text.
        var step = Host.Step();

        Assert.Equal(Host.ImageLink, step.Linkstring);
        Assert.Equal(Host.ImageLink, UI_Onedimension.Instance.linkControls1.Text);
        // 640 x 480: from (width / 20, height / 20) to (width / 20, height / 2).
        HTuple line = step.L_regions.Single().getModelData();
        Assert.Equal(new double[] { 32, 24, 32, 240 }, Enumerable.Range(0, 4).Select(i => line[i].D));
        // The form edits the step's own region list, not a copy.
        Assert.Same(step.L_regions, UI_Onedimension.Instance.regions);
    }

    [Fact]
    public void RunningFindsTheEdgesUnderTheLine()
    {
        var job = Host.Job();
        var step = Host.Step();
        Host.Line(step, 240, 100, 240, 500);

        var results = Host.Run(job, step);

        // Drawn left to right, the line meets the rising edge at 199.5 before the falling edge at
        // 399.5.
        Host.Found(results, 240, 199.5, 240, 399.5);
        // Distance from the image centre (240, 320).
        Assert.Equal(120.5, results[0].Distance, 1.0);
        Assert.Equal(79.5, results[1].Distance, 1.0);
        var table = UI_Onedimension.Instance.dgv_matchResult.Rows;
        Assert.Equal(2, table.Count);
        // Row numbers in the table start at 1.
        Assert.Equal(1, table[0].Cells[0].Value);
        Assert.Equal(results[1].Q_COL, (double)table[1].Cells[2].Value);
        // The third cell has opposite signs for the two edges: positive for the first, negative
        // for the second.
        Assert.True((double)table[0].Cells[3].Value > 0 && (double)table[1].Cells[3].Value < 0);
        // The fourth cell gives the gap to the next edge, 399.5 − 199.5 = 200, so the last row
        // leaves it empty.
        Assert.Equal(200, (double)table[0].Cells[4].Value, 1.0);
        Assert.Null(table[1].Cells[4].Value);
        var name = step.ModuleParam.ModuleName;
        Assert.Equal(true, job.Outputs[name + ".模块运行状态"]);
        var crosses = (List<HXLD>)job.Outputs[name + ".结果点"];
        Assert.Equal(2, crosses.Count);
        // The odd-indexed values of the first cross's contour average to the first edge's column.
        Assert.Equal(199.5, crosses[0].Geometry[0].Where((v, i) => i % 2 == 1).Average(), 1.0);
    }

    [Fact]
    public void PolarityAndEdgeSelectionChooseTheEdges()
    {
        var job = Host.Job();
        var step = Host.Step();
        Host.Line(step, 240, 100, 240, 500);

        step.polarity = "positive";
        // Positive polarity keeps only the rising edge and negative only the falling one; with
        // "all", edge selection picks the first or last along the line.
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
        // The run reports its message and returns false; starting ran at true proves the return
        // value was assigned.
        Assert.Contains("无图像输入", Host.Said(() => ran = step.ExeModule()));
        Assert.False(ran);
    }

    [Fact]
    public void TheLineFollowsALinkedPoseList()
    {
        var job = Host.Job();
        var step = Host.Step();
        // This line ends at column 300, so on its own it reaches only the edge at 199.5.
        Host.Line(step, 240, 100, 240, 300);
        var poses = new List<XYU> { Host.Pose(0, 150, 0) };
        job.Outputs["定位1.位置"] = poses;
        step.Linkstring4 = "定位1.位置";

        // The pose's Y of 150 shifts the line to columns 250–450, so it finds 399.5 instead.
        Host.Found(Host.Run(job, step), 240, 399.5);
        // A second run gives the same result, so the offset is not added twice and the pose list
        // is left unchanged.
        Host.Found(Host.Run(job, step), 240, 399.5);
        Assert.Equal(150, poses.Single().Point.Y);

        // The current pose becomes the template: the line stays where it is now.
        step.DataUp();
        poses[0] = Host.Pose(-100, 150, 0);
        // Only the change from the stored pose moves the line now: X drops by 100, so the row goes
        // from 240 to 140.
        Host.Found(Host.Run(job, step), 140, 199.5);
    }

    [Fact]
    public void TheLineFollowsASingleLinkedPoseAndAMissingLinkIsDropped()
    {
        var job = Host.Job();
        var step = Host.Step();
        Host.Line(step, 240, 100, 240, 300);
        // A single pose, not in a list, is followed the same way.
        job.Outputs["定位1.位置"] = Host.Pose(0, 150, 0);
        step.Linkstring4 = "定位1.位置";

        Host.Found(Host.Run(job, step), 240, 399.5);
        Host.Found(Host.Run(job, step), 240, 399.5);

        job.Outputs.Remove("定位1.位置");
        // When the linked output is gone, the run reports it and clears the pose link.
        Assert.Contains("链接模块不存在", Host.Said(() => step.ExeModule()));
        Assert.Null(step.Linkstring4);
    }

    [Fact]
    public void TheRotatedCaliperMeasuresAtTheToolsPose()
    {
        var job = Host.Job();
        var step = Host.Step();
        Host.Line(step, 240, 100, 240, 500);
        step.bPhi = true;
        step.toolPhi = Math.PI / 2;
        step.toolA = 0.3;
        step.angeleChange = 0.1;

        // The rectangle stands upright at the image centre.
        Host.Found(Host.Run(job, step), 99.5, 320, 379.5, 320);

        // The run leaves the tool's angle settings as they were set.
        Assert.Equal(0.3, step.toolA, 6);
        var name = step.ModuleParam.ModuleName;
        // The caliper region holds the centre, the angle, then half-lengths 200 (half the
        // 400-pixel line) and 40.
        Assert.Equal(new[] { 240, 320, Math.PI / 2, 200, 40 }, ((HRegion)job.Outputs[name + ".卡尺"]).Geometry.Single());
        var arrow = ((HXLD)job.Outputs[name + ".搜索方向"]).Geometry.Single();
        // The search arrow points 100 rows up from the centre; values are rounded to hide
        // floating-point error from the rotation.
        Assert.Equal(new[] { 240.0, 320, 140, 320 }, arrow.Take(4).Select(v => Math.Round(v, 6)));
    }

    [Fact]
    public void ArrowContours()
    {
        Host.Job();
        var step = Host.Step();

        step.gen_arrow_contour_xld(out HObject arrow, 0, 0, 0, 100, 50, 125);
        // For a shaft from (0, 0) to (0, 100), the head sides return to column 100 − 50 = 50 and
        // sit at rows ±125 / 2 = ±62.5, each drawn back to the tip.
        Assert.Equal(new double[] { 0, 0, 0, 100, 62.5, 50, 0, 100, -62.5, 50, 0, 100 }, arrow.Geometry.Single());

        step.gen_arrow_contour_xld(out HObject point, 5, 7, 5, 7, 50, 125);
        // When start and end are the same, the contour is just that point.
        Assert.Equal(new double[] { 5, 7 }, point.Geometry.Single());
    }

    [Fact]
    public void ASavedStepMeasuresTheSameEdges()
    {
        var job = Host.Job();
        var step = Host.Step();
        Host.Line(step, 240, 100, 240, 500);
        step.polarity = "negative";
        var before = Host.Run(job, step).Select(r => r.Q_COL).ToList();

        var formatter = new BinaryFormatter();
        var saved = new MemoryStream();
        // The step is saved and restored with BinaryFormatter, so its measuring settings must
        // survive serialization.
        formatter.Serialize(saved, step);
        saved.Position = 0;
        var restored = (Onedimension)formatter.Deserialize(saved);

        Assert.Equal(before, Host.Run(job, restored).Select(r => r.Q_COL));
        // Negative polarity leaves one edge, so the comparison checks a real value.
        Assert.Single(before);
    }
}
