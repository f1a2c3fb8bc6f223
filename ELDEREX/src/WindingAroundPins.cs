/*
 * Builds a winding path of coils and straight lines around a sequence of pins given as circles.
 * The constructor turns the circles into a linked chain of PinForWinding objects, folding a circle
 * that repeats the current pin's center into an extra turn. It can drop pins with nearly collinear
 * centers and relink the rest, then adds turns at both ends. It computes every pin's tangent line
 * to the next before asking each pin, in order, for its curves. Each pin yields a spiral around
 * its circle and the line to the next pin; the last pin yields only its spiral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX;

public class WindingAroundPins
{
    private List<Circle> lst_circles;
    private bool suppressColinear;
    private double deviation;
    private int numberOfTurnsAddedAtExtremities;
    private double dZbyTurn;
    private bool option;
    private double tolerance;

    private List<PinForWinding> lst_pins;
    private List<PinForWinding> lst_pinsLast;
    private List<Curve> curvesAroundPins;

    public WindingAroundPins(List<Circle> arg_lst_circles,
        bool arg_suppressColinear,
        double arg_deviation,
        int arg_numberOfTurnsAddedAtExtremities,
        double arg_dZbyTurn,
        bool arg_option, bool optionStart)
    {
        this.lst_circles = arg_lst_circles;
        this.suppressColinear = arg_suppressColinear;
        this.deviation = arg_deviation;
        this.numberOfTurnsAddedAtExtremities = arg_numberOfTurnsAddedAtExtremities;
        this.dZbyTurn = arg_dZbyTurn;
        this.option = arg_option;
        // The repeat-center test and the tangent lines use deviation/100, while the collinear
        // reduction uses deviation itself. Example: deviation 1 merges consecutive circles whose
        // centers lie within 0.01.
        this.tolerance = this.deviation / 100;

        this.lst_pins = new List<PinForWinding>();

        // With fewer than two circles lst_pins stays empty, and no curves are built below.
        if (this.lst_circles != null && this.lst_circles.Count > 1)
        {
            PinForWinding lastPin = new PinForWinding(this.lst_circles[0], null);
            lst_pins.Add(lastPin);
            for (int i = 1; i < this.lst_circles.Count; i++)
            {
                var cir = this.lst_circles[i];
                if (cir.IsValid)
                {
                    // The comparison is only against the latest pin, so a center that returns
                    // after other pins makes a new pin.
                    var p = lastPin.AddCircle(cir, (this.deviation / 100));
                    if (p != null)
                    {
                        lastPin = p;
                        this.lst_pins.Add(lastPin);
                    }

                }
            }



        }



        
        // Without reduction, lst_pinsLast is the same list, linked as AddCircle built it.
        this.lst_pinsLast = this.lst_pins;
        if (this.suppressColinear)
        {
            var lst_pointX = new List<Point3d>();
            foreach (var pin in this.lst_pins)
            {
                lst_pointX.Add(pin.GetCenter());
            }
            Point3dTools.ColinearPointsReduction(lst_pointX, this.deviation, out var lst_indexes);

            this.lst_pinsLast = new List<PinForWinding>();

            foreach (var i in lst_indexes)
            {
                this.lst_pinsLast.Add(this.lst_pins[i]);
            }

            // Relinking is needed because kept pins still point at neighbours that may have been
            // dropped.
            for (int i = 0; i < this.lst_pinsLast.Count; i++)
            {
                PinForWinding previous = null;
                PinForWinding next = null;
                if (i - 1 >= 0)
                {
                    previous = this.lst_pinsLast[i - 1];
                }
                if (i + 1 < this.lst_pinsLast.Count)
                {
                    next = this.lst_pinsLast[i + 1];
                }
                this.lst_pinsLast[i].SetPrevious(previous);
                this.lst_pinsLast[i].SetNext(next);
            }

        }
        if (this.lst_pinsLast.Count == 0)
        {
            this.curvesAroundPins = new List<Curve>();
            return;
        }
        // With a single pin both calls reach the same pin, which then gets twice the extra turns.
        this.lst_pinsLast[0].AddTurns(this.numberOfTurnsAddedAtExtremities);
        this.lst_pinsLast[this.lst_pinsLast.Count - 1].AddTurns(this.numberOfTurnsAddedAtExtremities);
        // Every line must exist first. A pin's curves start from the end of the previous pin's
        // line, and CalculateCurves later replaces only the start of a line, so that end stays
        // put.
        for (global::System.Int32 i = 0; i < this.lst_pinsLast.Count; i++)
        {
            this.lst_pinsLast[i].CalculateLine(this.option, this.tolerance);
        }

        this.curvesAroundPins = new List<Curve>();
        for (int i = 0; i < this.lst_pinsLast.Count; i++)
        {
            this.curvesAroundPins.AddRange(this.lst_pinsLast[i].CalculateCurves(this.dZbyTurn, this.option, this.tolerance, optionStart));
        }


    }

    public List<Curve> GetCurvesAroundPins()
    {

        return SingletonLicence.Instance.ApplyLicenceToListCurves(this.curvesAroundPins, 2);

    }
}

/// <summary>
/// One pin in the chain: its circle, the extra full turns wound around it, the line toward the next
/// pin (Line.Unset until computed), and links to its neighbours.
/// </summary>
public class PinForWinding
{
    private Circle circle;
    private Int32 numberOfTurns;
    private Line lineToNext;
    private PinForWinding previousNeedle;
    private PinForWinding nextNeedle;
    public void CalculateLine(bool option, global::System.Double tolerance)
    {
        if (this.nextNeedle != null)
        {
            this.lineToNext = CircleTools.GetLineBetween2CirclesIn3D(this.circle, this.nextNeedle.GetCircle(), option, tolerance);
        }

    }
    public Line GetLineToNext()
    {
        return this.lineToNext;
    }
    public List<Curve> CalculateCurves(global::System.Double pitch, bool option, global::System.Double tolerance, bool optionForStart)
    {
        var listCurves = new List<Curve>();
        Curve spiral = null;
        var sgn = 1.0;
        // option true winds with positive turn counts and false with negative ones; the same flag
        // also goes to the tangent-line computation.
        if (!option)
        {
            sgn = -1.0;
        }
        if (this.nextNeedle != null)
        {
            if (this.lineToNext == Line.Unset)
            {
                this.lineToNext = CircleTools.GetLineBetween2CirclesIn3D(this.circle, this.nextNeedle.GetCircle(), option, tolerance);
            }
            if (this.previousNeedle == null)
            {
                if (this.numberOfTurns > 0)
                {
                    var sgn2 = 1.0;
                    Point3d ptStart = this.lineToNext.From;
                    Point3d center = this.circle.Center;
                    // Example: pitch 2 and 3 turns move the start and center 6 along the normal,
                    // and the negative pitch brings the coil back down to the circle's plane after
                    // 3 turns.
                    if (!optionForStart)
                    {
                        ptStart = this.lineToNext.From + this.circle.Normal*pitch*this.numberOfTurns;
                        center += this.circle.Normal*pitch*this.numberOfTurns;
                        sgn2 = -1.0;
                    }
                    spiral = NurbsCurve.CreateSpiral(center, this.circle.Normal, ptStart, sgn2 * pitch, sgn * this.numberOfTurns, this.circle.Radius, this.circle.Radius);
                }
            }
            else
            {
                var t_pre = 0.0;
                this.circle.ClosestParameter(this.previousNeedle.GetLineToNext().To, out t_pre);
                Point3d ptStart = this.previousNeedle.GetLineToNext().To;
                Vector3d tanStart = this.circle.TangentAt(t_pre);
                var t_current = 0.0;
                this.circle.ClosestParameter(this.lineToNext.From, out t_current);
                Point3d ptEnd = this.lineToNext.From;
                // Arc from the arrival point, tangent to the circle there, to the departure point;
                // its angle as a fraction of a turn becomes the coil's partial turn.
                Arc arc = new Arc(ptStart, tanStart, ptEnd);
                // When no valid arc forms or it is shorter than tolerance, as when arrival and
                // departure coincide, the pin gets one whole extra turn instead.
                if (!arc.IsValid || arc.Length < tolerance)
                {
                    spiral = NurbsCurve.CreateSpiral(this.circle.Center, this.circle.Normal, ptStart, pitch, sgn * (this.numberOfTurns + 1), this.circle.Radius, this.circle.Radius);
                }
                else
                {
                    var angle = arc.Angle / (2 * Math.PI);
                    // Reverse winding covers the complementary part of the turn. Example: an arc
                    // angle of π/2 gives 0.25; with option false it becomes −0.75, and with 2
                    // extra turns the count is −2 − 0.75 = −2.75.
                    if (!option)
                    {
                        angle = (arc.Angle / (2 * Math.PI)) - 1;
                    }
                    
                    spiral = NurbsCurve.CreateSpiral(this.circle.Center, this.circle.Normal, ptStart, pitch, this.numberOfTurns * sgn + angle, this.circle.Radius, this.circle.Radius);
                }


            }
            if (spiral != null)
            {
                // Restarts the outgoing line at the spiral's end, which has moved along the normal
                // by the pitch, so the line and the coil meet.
                this.lineToNext = new Line(spiral.PointAtEnd, this.lineToNext.To);
                listCurves.Add(spiral);
            }
            listCurves.Add(lineToNext.ToNurbsCurve());

        }
        else
        {
            if (this.numberOfTurns > 0)
            {
                // The last pin starts at the arrival point, or at the circle's zero parameter when
                // it has no previous pin.
                Point3d ptStartLast = this.previousNeedle != null ? this.previousNeedle.GetLineToNext().To : this.circle.PointAt(0);
                spiral = NurbsCurve.CreateSpiral(this.circle.Center, this.circle.Normal, ptStartLast, pitch, sgn * this.numberOfTurns, this.circle.Radius, this.circle.Radius);
                if (spiral != null)
                {
                    listCurves.Add(spiral);
                }
            }

        }


        return listCurves;
    }

    public PinForWinding(Circle arg_circle, PinForWinding arg_previous)
    {
        this.circle = arg_circle;
        this.numberOfTurns = 0;
        this.lineToNext = Line.Unset;
        this.previousNeedle = arg_previous;
        this.nextNeedle = null;
    }

    public Circle GetCircle()
    {
        return this.circle;
    }

    /// <summary>
    /// A circle centered within tolerance of this pin adds one turn here and returns null;
    /// otherwise it becomes the next pin, linked both ways.
    /// </summary>
    public PinForWinding AddCircle(Circle arg_circle, global::System.Double tolerance)
    {
        if (this.circle.Center.DistanceTo(arg_circle.Center) < tolerance)
        {
            this.numberOfTurns++;
            return null;
        }
        else
        {
            nextNeedle = new PinForWinding(arg_circle, this);
            return nextNeedle;
        }


    }

    public void SetPrevious(PinForWinding arg_previous)
    {
        this.previousNeedle = arg_previous;
    }

    public void SetNext(PinForWinding arg_next)
    {
        this.nextNeedle = arg_next;
    }

    public void AddTurns(global::System.Int32 arg_numberOfTurnToAdd)
    {
        // Negative counts are clamped to zero.
        this.numberOfTurns += global::System.Math.Max(0, arg_numberOfTurnToAdd);
    }

    public void AddTurnsJustIfExtremities(global::System.Int32 arg_numberOfTurnToAdd)
    {
        if (this.nextNeedle == null || this.previousNeedle == null)
        {
            this.numberOfTurns += global::System.Math.Max(0, arg_numberOfTurnToAdd);
        }
    }

    public Point3d GetCenter()
    {
        return this.circle.Center;
    }

}
