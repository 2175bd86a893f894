/*
 * Converts coordinates and geometries between spatial reference systems identified by SRID,
 * building each conversion once per thread and reusing it. FromSrid and GetTransformer keep
 * separate caches: the first caches full coordinate transformations built from SridReader
 * coordinate systems, the second caches only the math transform built from parsed WKT.
 * TransformGeometry goes through GetTransformer. All factories and caches are thread-static and
 * created lazily, so threads share no state and need no locking.
 */
using System;
using System.Collections.Generic;
using ProjNet.CoordinateSystems;
using NetTopologySuite.CoordinateSystems.Transformations;
using ProjNet.CoordinateSystems.Transformations;
using Shared.Classes;
namespace MelnoNo.WebViewer.Utils {
    public static class CoordinateTransformationWrapper {
        #region Static Members
        /// <summary>
        /// Simple object factory for 'GeoAPI.CoordinateSystems.ICoordinateSystem'
        /// objects, replacing a lot of the more complex methods in previous CS API's
        /// </summary>        
        [ThreadStatic]
        static ICoordinateSystemFactory _facCoordinateSystemFactory;
        /// <summary>
        /// Thread-static fields get no per-thread initializer run, so these start null on every
        /// thread and are filled by the lazy getters below.
        /// </summary>
        [ThreadStatic]
        static CoordinateTransformationFactory _facCoordinateTransformation;
        [ThreadStatic]
        static Dictionary<Pair<int>, IMathTransform> _dicMathTransforms;
        /// <summary>
        /// Dictionary mapping direct coordinate transformations using EPSG SRIDs
        /// </summary>
        [ThreadStatic]
        static Dictionary<Pair<int>, ICoordinateTransformation> _dicTransformations;

        /// <summary>
        /// Creates the factory on the first access on each thread and returns that same instance
        /// afterwards.
        /// </summary>
        public static ICoordinateSystemFactory CoordinateSystemFactory {
            get {
                return _facCoordinateSystemFactory ?? (_facCoordinateSystemFactory = new ProjNet.CoordinateSystems.CoordinateSystemFactory());
            }
        }

        public static CoordinateTransformationFactory CoordinateTransformationFactory {
            get {
                return _facCoordinateTransformation ?? (_facCoordinateTransformation = new ProjNet.CoordinateSystems.Transformations.CoordinateTransformationFactory());
            }
        }        

        /// <summary>
        /// Cache for GetTransformer, keyed by the input and output SRID pair.
        /// </summary>
        static Dictionary<Pair<int>, IMathTransform> MathTransforms {
            get { return _dicMathTransforms ?? (_dicMathTransforms = new Dictionary<Pair<int>, IMathTransform>()); }
        }

        /// <summary>
        /// Cache for FromSrid, separate from MathTransforms, so calling both methods with one pair
        /// builds the conversion twice.
        /// </summary>
        static Dictionary<Pair<int>, ICoordinateTransformation> Transformations {
            get { return _dicTransformations ?? (_dicTransformations = new Dictionary<Pair<int>, ICoordinateTransformation>()); }
        }
        #endregion
        /// <summary>
        /// For example, FromSrid(4326, 3857) builds and stores a transformation on the first call,
        /// and a second call on that thread returns the same object.
        /// </summary>
        public static ICoordinateTransformation FromSrid(int iInSrid, int iOutSrid) {
            Pair<int> d = new Pair<int>(iInSrid, iOutSrid);
            ICoordinateTransformation result;
            if (!Transformations.TryGetValue(d, out result)) {
                ICoordinateSystem csInFrom = SridReader.GetProjCoordinateSystemBySrid(iInSrid);
                ICoordinateSystem csOutFrom = SridReader.GetProjCoordinateSystemBySrid(iOutSrid);
                result = CoordinateTransformationFactory.CreateFromCoordinateSystems(csInFrom, csOutFrom);

                // Only reached after TryGetValue missed, so Add never meets a duplicate key on
                // this thread; if building throws, nothing is stored and the next call tries
                // again.
                Transformations.Add(d, result);
            }
            return result;
        }

        public static string GetPROJCSWKT(int srid) {
            return SridReader.GetPROJCSWKT(srid);
        }
        
        /// <summary>
        /// Gets a transformation using a EPSG SRID to determine the 
        /// coordinate systems describing the transformation
        /// </summary>
        /// <param name="iInSrid"></param>
        /// <param name="iOutSrid"></param>
        /// <returns></returns>
        public static IMathTransform GetTransformer(int iInSrid, int iOutSrid) {
            Pair<int> d = new Pair<int>(iInSrid, iOutSrid);
            IMathTransform result;
            if (!MathTransforms.TryGetValue(d, out result)) {
                // Both systems are parsed from WKT text rather than taken directly from SridReader
                // as FromSrid does.
                ICoordinateSystem csInFrom = CoordinateSystemFactory.CreateFromWkt(CoordinateTransformationWrapper.GetPROJCSWKT(iInSrid));
                ICoordinateSystem csOutFrom = CoordinateSystemFactory.CreateFromWkt(CoordinateTransformationWrapper.GetPROJCSWKT(iOutSrid));
                // Only the math transform is kept; the wrapping transformation object is
                // discarded.
                result = CoordinateTransformationFactory.CreateFromCoordinateSystems(csInFrom, csOutFrom).MathTransform;

                MathTransforms.Add(d, result);
            }
            return result;
        }

        /// <summary>
        /// The result is built with the input geometry's own factory; a null geometry throws when
        /// its Factory is read.
        /// </summary>
        public static IGeometry TransformGeometry(IGeometry geom, int iInSrid, int iOutSrid) {            
            return GeometryTransform.TransformGeometry(geom.Factory, geom, GetTransformer(iInSrid, iOutSrid));            
        }
    }
}
