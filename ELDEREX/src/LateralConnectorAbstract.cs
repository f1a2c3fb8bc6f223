/*
 * Base type: each lateral connector builds additive and subtractive outline curves on a given
 * plane.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    public abstract class LateralConnectorAbstract
    {
        public abstract List<Curve> GetAdditiveConnector(Plane arg_plane);
        public abstract List<Curve> GetSubstractiveConnector(Plane arg_plane);
    }
}
