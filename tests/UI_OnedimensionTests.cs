/*
 * Tests for the step's settings form, worked through its controls the way a user would. Each test
 * gets a fresh job and step with the line from (240, 100) to (240, 500), and the form's singleton
 * is given that step and disposed afterwards. The checks cover what the form shows, how edits
 * change the step and later runs, and how the result table and crosses respond to clicks.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VisionCore;
using Xunit;
using ZenviNo;

/// <summary>The settings form, opened by the host for one step and edited as a user edits it.</summary>
public sealed class UI_OnedimensionTests : IDisposable
{
    private readonly Cthread job = Host.Job();
    private readonly Onedimension step = Host.Step();
    private readonly UI_Onedimension form = UI_Onedimension.Instance;

    public UI_OnedimensionTests()
    {
        Host.Line(step, 240, 100, 240, 500);
        form.tool = step;
    }

    public void Dispose() => form.Dispose();

    [Fact]
    public void OpeningShowsTheStepsValuesAndPreviewsItsLine()
    {
        step.RoiWidthLen2 = 25;
        step.edgeSelect = "last";
        form.Show();

        // The link controls show the line's points as text: the second is the start row and the
        // fifth is the end column.
        Assert.Equal("240", form.linkControls2.Text);
        Assert.Equal("500", form.linkControls5.Text);
        Assert.Equal(25, form.cNumericUpDown1.Value);
        // With edge selection set to "last", the second combo box shows index 2.
        Assert.Equal(2, form.cComboBox2.SelectedIndex);
        Assert.Same(job.Outputs[Host.ImageLink], form.hWindow_Final1.Image);
        var cross = form.hWindow_Final1.Shown.Single();
        Assert.Equal("blue", cross.Color);
        // The preview cross in blue sits at the last edge's column.
        Assert.Equal(399.5, cross.Obj.Geometry[0][5], 1.0);
    }

    [Fact]
    public void EditingAParameterChangesTheNextRun()
    {
        form.Show();
        form.cComboBox1.SelectedIndex = 2;
        Assert.Equal("negative", step.polarity);
        form.cNumericUpDown2.Value = 200;
        Assert.Equal(200, step.AmplitudeThreshold);

        // A threshold of 200 finds no edges, but 12 finds the falling edge again.
        Assert.Empty(Host.Run(job, step));
        form.cNumericUpDown2.Value = 12;
        Host.Found(Host.Run(job, step), 240, 399.5);
    }

    [Fact]
    public void EditingThePointsMovesTheLine()
    {
        job.Outputs["定位1.行"] = 50.0;
        form.Show();
        // The name of an earlier step's output links the start row to it.
        form.linkControls2.Text = "定位1.行";
        form.linkControls3.Text = "300";
        form.linkControls4.Text = "450";
        form.linkControls5.Text = "300";

        // The start row comes from the linked value 50, so the line runs from rows 50 to 450 down
        // column 300.
        Host.Found(Host.Run(job, step), 99.5, 300, 379.5, 300);
        Assert.Equal("定位1.行", step.Linkstring0);
    }

    [Fact]
    public void RunningFromTheFormFillsTheTable()
    {
        form.Show();
        form.btn_Run.PerformClick();

        var table = form.dgv_matchResult.Rows;
        Assert.Equal(2, table.Count);
        Assert.Equal(399.5, (double)table[1].Cells[2].Value, 1.0);
    }

    [Fact]
    public void ClickingAResultRowShowsARedCrossAtItsPoint()
    {
        form.Show();
        form.btn_Run.PerformClick();
        // OnCellClick is protected, so the test calls it through reflection with column 0 and row
        // 1, the second result.
        typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form.dgv_matchResult, new object[] { new DataGridViewCellEventArgs(0, 1) });

        var cross = form.hWindow_Final1.Shown.Single();
        Assert.Equal("red", cross.Color);
        // The cross's centre: row, column.
        Assert.Equal(240, cross.Obj.Geometry[0][4], 1.0);
        Assert.Equal(399.5, cross.Obj.Geometry[0][5], 1.0);
    }
}
