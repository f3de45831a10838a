// Stand-in for the Graph Maker plugin's WMG_* types. It draws nothing: it keeps the axes' values
// and the series' points, keeps one node object per point, sets label texts, and applies an
// animation's end value at once, then its callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WMG_Change_Obj
{
    public delegate void ObjChangedHandler();
    public event ObjChangedHandler OnChange;
    public void Changed() { OnChange?.Invoke(); }
}

public class WMG_Legend
{
    public bool hideLegend;
}

public class WMG_Node : MonoBehaviour { }

public class WMG_Axis
{
    public enum labelTypes { ticks, groups }
    public delegate string AxisLabelLabeler(WMG_Axis axis, int labelIndex);

    public labelTypes LabelType;
    public bool SetLabelsUsingMaxMin, hideLabels, hideTicks, hideGrid, MaxAutoGrow, MinAutoGrow;
    public int AxisNumTicks = 5;
    public float AxisMinValue, AxisMaxValue = 1;
    public AxisLabelLabeler axisLabelLabeler;
    public List<GameObject> axisLabels = new List<GameObject>();
}

public class WMG_Series
{
    public delegate string SeriesDataLabeler(WMG_Series series, float val, int labelIndex);

    internal WMG_Axis_Graph graph;
    readonly List<GameObject> nodes = new List<GameObject>();
    public Color pointColor, lineColor;
    public float lineScale, pointWidthHeight;
    public List<Vector2> pointValues = new List<Vector2>();
    public SeriesDataLabeler seriesDataLabeler;

    /// <summary>One node object per point, placed in the graph's area by its value.</summary>
    public List<GameObject> getPoints()
    {
        while (nodes.Count > pointValues.Count) { UnityEngine.Object.Destroy(nodes[nodes.Count - 1]); nodes.RemoveAt(nodes.Count - 1); }
        while (nodes.Count < pointValues.Count)
        {
            var node = new GameObject("Node");
            node.AddComponent<WMG_Node>();
            node.transform.SetParent(graph.transform, false);
            nodes.Add(node);
        }
        graph.Grow();
        for (int i = 0; i < nodes.Count; i++) nodes[i].transform.localPosition = graph.Place(pointValues[i]);
        return nodes;
    }

    public GameObject getLastPoint() { var p = getPoints(); return p.Count == 0 ? null : p[p.Count - 1]; }

    public Vector2 getNodeValue(WMG_Node node) { return pointValues[nodes.IndexOf(node.gameObject)]; }
}

public class WMG_Axis_Graph : MonoBehaviour
{
    public delegate void GraphBackgroundChangedHandler(WMG_Axis_Graph aGraph);
    public event GraphBackgroundChangedHandler GraphBackgroundChanged;

    const float width = 600, height = 300;
    public WMG_Legend legend = new WMG_Legend();
    public WMG_Axis xAxis = new WMG_Axis { AxisMaxValue = 300 };
    public WMG_Axis yAxis = new WMG_Axis { AxisMinValue = 1, AxisMaxValue = 2 };
    public bool autoAnimationsEnabled, resizeEnabled, tooltipDisplaySeriesName;
    public float axisWidth;
    public GameObject graphBackground;
    public Vector2 paddingLeftRight = new Vector2(40, 20);
    readonly List<WMG_Series> series = new List<WMG_Series>();

    void Awake()
    {
        if (graphBackground == null)
        {
            var area = new GameObject("Graph Area");
            area.transform.SetParent(transform, false);
            graphBackground = new GameObject("Graph Background");
            graphBackground.AddComponent<Image>();
            graphBackground.transform.SetParent(area.transform, false);
        }
    }

    public WMG_Series addSeries()
    {
        var s = new WMG_Series { graph = this };
        series.Add(s);
        return s;
    }

    internal Vector3 Place(Vector2 value)
    {
        float x = (value.x - xAxis.AxisMinValue) / Math.Max(1e-6f, xAxis.AxisMaxValue - xAxis.AxisMinValue) * width;
        float y = (value.y - yAxis.AxisMinValue) / Math.Max(1e-6f, yAxis.AxisMaxValue - yAxis.AxisMinValue) * height;
        return new Vector3(x, y, 0);
    }

    internal void Grow()
    {
        foreach (var s in series)
            foreach (var p in s.pointValues)
            {
                if (yAxis.MaxAutoGrow && p.y > yAxis.AxisMaxValue) yAxis.AxisMaxValue = p.y;
                if (yAxis.MinAutoGrow && p.y < yAxis.AxisMinValue) yAxis.AxisMinValue = p.y;
            }
    }

    /// <summary>Grows the y axis to hold every point, then sets the y axis label texts.</summary>
    public void Refresh()
    {
        Grow();
        while (yAxis.axisLabels.Count < yAxis.AxisNumTicks)
        {
            var label = new GameObject("yAxisLabel" + yAxis.axisLabels.Count);
            label.AddComponent<Text>();
            label.transform.SetParent(transform, false);
            yAxis.axisLabels.Add(label);
        }
        if (yAxis.axisLabelLabeler != null)
            for (int i = 0; i < yAxis.axisLabels.Count; i++)
                yAxis.axisLabels[i].GetComponent<Text>().text = yAxis.axisLabelLabeler(yAxis, i);
        GraphBackgroundChanged?.Invoke(this);
    }

    public void changeSpriteColor(GameObject obj, Color color) { var img = obj.GetComponent<Image>(); if (img != null) img.color = color; }
    /// <summary>
    /// Returns 600 whatever object is passed, where Graph Maker measures the given sprite.
    /// </summary>
    public float getSpriteWidth(GameObject obj) { return width; }
    /// <summary>
    /// An empty body, so sizes never change, whereas Graph Maker resizes the object.
    /// </summary>
    public void changeSpriteSize(GameObject obj, int w, int h) { }
    public void changeSpritePositionTo(GameObject obj, Vector3 pos) { obj.transform.localPosition = pos; }
    public void changeSpritePositionToX(GameObject obj, float x) { var p = obj.transform.localPosition; obj.transform.localPosition = new Vector3(x, p.y, p.z); }
    public void changeSpritePositionToY(GameObject obj, float y) { var p = obj.transform.localPosition; obj.transform.localPosition = new Vector3(p.x, y, p.z); }
    public void changeLabelText(GameObject obj, string text) { obj.GetComponent<Text>().text = text; }
}

public static class WMG_Anim
{
    /// <summary>
    /// Duration and ease are ignored and the end value applied at once, where Graph Maker tweens it
    /// over the duration through DOTween. onUpdate therefore runs only once.
    /// </summary>
    public static void animFloatCallbacks(Func<float> getter, Action<float> setter, float duration, float endValue, Action onUpdate, Action onComplete, Ease ease)
    {
        setter(endValue);
        onUpdate?.Invoke();
        onComplete?.Invoke();
    }

    public static void animVec2CallbackU(Func<Vector2> getter, Action<Vector2> setter, float duration, Vector2 endValue, Action onUpdate, Ease ease)
    {
        setter(endValue);
        onUpdate?.Invoke();
    }
}

public static class WMG_Util
{
    public static float RemapFloat(float val, float from1, float to1, float from2, float to2)
    {
        return to1 == from1 ? from2 : from2 + (val - from1) / (to1 - from1) * (to2 - from2);
    }

    public static Vector2 RemapVec2(float val, float from1, float to1, Vector2 from2, Vector2 to2)
    {
        return new Vector2(RemapFloat(val, from1, to1, from2.x, to2.x), RemapFloat(val, from1, to1, from2.y, to2.y));
    }
}
