/*
 * Computes the geometry for a graph of daily activity counts over up to 30 days. Each bar is 25
 * wide and 209 tall, and GetY scales a day's count by GraphFactor so the largest count reaches
 * 152, which is 209 minus 57, with 7 as the lowest height. The point helpers build each day's
 * start, middle and end points and the "worm" segments that join one bar's middle to the next. The
 * constructor stores its inputs and checks for high activity only when minDate and maxDate are
 * exactly 29 days apart.
 */
using System;
using System.Collections.Generic;
#nullable enable

namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackGraph
{
    private List<DayPoint> _trackDataFor30Days;
    private readonly int _totalBacktrackDays;
    private readonly double _fileAverage;
    private readonly double _maxSizeBackTrack;
    private readonly DateTime _minDate;
    private const float BottomMargin = 7f;
    private const int NumberOfDaysToShow = 2;
    private bool _shouldShowHighActivity;
    private double _dateDiff;

    internal float BarWidth => 25f;

    internal float BarHeight => 209f;

    internal Point GetMidPoint(Point end) => new() { X = BarWidth / 2, Y = end.Y };

    internal Point CreateNewStartPoint() => GetMidPoint(GetNewEndPoint(0));

    internal Point CreateNewStartPoint(Point point) => new(0, point.Y);

    internal Point GetNewEndPoint(int day) => new(BarWidth, GetY(day));

    internal float AverageLineYPoint => (float)(GraphFactor() * _fileAverage);

    /// <summary>
    /// A day is marked only when marking is still enabled after CalculateHighActivity and that
    /// day's count equals the maximum.
    /// </summary>
    internal bool IsHighActivity(int day) => _shouldShowHighActivity && _trackDataFor30Days[day].Count == _maxSizeBackTrack;

    /// <summary>
    /// With DateDiff 20 this holds from day 9 onward, and with DateDiff 29 it holds for every day
    /// from 0.
    /// </summary>
    internal bool IsWormNeed(int day) => (29 - _dateDiff) <= day;

    internal double DateDiff => _dateDiff;

    internal Point WormStartPoint(int day)
    {
        var endPoint = GetNewEndPoint(day);
        var midPoint = GetMidPoint(endPoint);
        return new(0, midPoint.Y);
    }

    internal Point WormEndPoint(int day)
    {
        var midPoint = GetMidPoint(GetNewEndPoint(day + 1));
        return new(BarWidth, midPoint.Y);
    }

    /// <summary>
    /// For example, a maximum of 304 gives 152 / 304 = 0.5 units per count; a maximum of 0 divides
    /// by 1 instead, so the factor is 152 rather than a division by zero.
    /// </summary>
    private float GraphFactor() => (float)((BarHeight - 57) / (_maxSizeBackTrack == 0 ? 1 : _maxSizeBackTrack));

    /// <summary>
    /// True when whole days from minDate plus day up to today come to exactly 1, which means that
    /// bar is yesterday's.
    /// </summary>
    private bool IsLastDay(int day) => DateTime.Today.Subtract(_minDate.AddDays(day)).Days - 1 == 0;

    public BacktrackGraph(int days, double fileAverage, List<DayPoint> trackDataFor30Days, double maxSizeBackTrack,
        DateTime minDate, DateTime maxDate, bool shouldShowHighActivity)
    {
        _totalBacktrackDays = days;
        _fileAverage = fileAverage;
        _trackDataFor30Days = trackDataFor30Days;
        _maxSizeBackTrack = maxSizeBackTrack;
        _minDate = minDate;
        _dateDiff = maxDate.Subtract(minDate).TotalDays;
        // TotalDays includes fractions, so a span that is not a whole 29 days leaves
        // _shouldShowHighActivity false.
        if (_dateDiff == 29)
        {
            _shouldShowHighActivity = shouldShowHighActivity;
            CalculateHighActivity();
        }
    }

    /// <summary>
    /// Counts the days whose count equals the maximum; a third such day is more than
    /// NumberOfDaysToShow, so the markers are switched off, while one or two such days keep them.
    /// </summary>
    private void CalculateHighActivity()
    {
        var v = 0;
        foreach (var t in _trackDataFor30Days)
        {
            if (t.Count == _maxSizeBackTrack)
            {
                v++;
                if (v > NumberOfDaysToShow)
                {
                    _shouldShowHighActivity = false;
                    break;
                }
            }
        }
    }

    internal Point GetMidToEndPoint(Point from, int day)
    {
        if (IsLastDay(day))
        {
            return from;
        }
        // For the final bar the index is pulled back one so that day + 1 reads the last entry and
        // not one past it; the middle then averages from.Y with the last bar's own height.
        if (day == _totalBacktrackDays - 1)
        {
            day = _totalBacktrackDays - 2;
        }

        var nextY = GetY(day + 1);
        return new() { X = BarWidth, Y = (from.Y + nextY) / 2};
    }

    private float GetY(int day = -1)
    {
        // The default day of -1 plots the file average instead of a day's count.
        var count = day == -1 ? _fileAverage : _trackDataFor30Days[day].Count;
        if(count == -1)
        {
            count = 0;
        }
            
        var calculate = GraphFactor() * count;
        // For example, a factor of 0.5 and a count of 10 give 5, which is raised to the margin of
        // 7 so short bars stay visible.
        if (calculate < BottomMargin)
        {
            return BottomMargin;
        }
        return (float)calculate;
    }
}
