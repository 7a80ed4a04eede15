/*
 * Holds the descriptive fields of one coordinate system, projected or geographic, as bindable
 * properties for a detail view. Each setter calls MvvmLight's Set, which stores the new value and
 * raises PropertyChanged only when it differs from the old one. Nothing here derives, validates or
 * cross-checks values. Each field keeps its default (null, 0 or false) until a caller assigns it.
 */
using GalaSoft.MvvmLight;
using System.Collections;
using System.Collections.Generic;
using EvnoTec.ZaldeLix.DatabaseServices;

namespace BelbeRio.ViewModel
{
    /// <summary>
    /// Every property follows one pattern, so a new field needs only a backing field, a getter and
    /// a Set call. Passing the backing field by ref lets Set compare and replace it in one step.
    /// </summary>
    public class VM_CSDetail:ViewModelBase
    {
        //坐标系名称
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                Set(ref _name, value);
            }

        }

        //坐标系代码
        private string _code;
        public string Code
        {
            get { return _code; }
            set
            {
                Set(ref _code, value);
            }

        }

        //坐标系验证名称
        private string _authName;
        public string AuthName
        {
            get { return _authName; }
            set
            {
                Set(ref _authName, value);
            }

        }

        //坐标系线性单位
        private string _unit;
        public string Unit
        {
            get { return _unit; }
            set
            {
                Set(ref _unit, value);
            }

        }

        //坐标系单位的比例
        private double _unitScale;
        /// <summary>
        /// Kept apart from Unit: changing Unit does not update this scale, and nothing here changes
        /// it when Unit changes.
        /// </summary>
        public double UnitScale
        {
            get { return _unitScale; }
            set
            {
                Set(ref _unitScale, value);
            }

        }

        //是否投影坐标系统
        private bool _isProjection;
        /// <summary>
        /// Only a flag. Setting it to false does not clear Projection or ProjectionParas, because
        /// the flag and those fields are assigned independently.
        /// </summary>
        public bool IsProjection
        {
            get { return _isProjection; }
            set
            {
                Set(ref _isProjection, value);
            }

        }

        //投影方式
        private string _projection;
        public string Projection
        {
            get { return _projection; }
            set
            {
                Set(ref _projection, value);
            }

        }

        //投影的方式参数
        private ICollection<GeoProjectionParameter> _projectionParas;
        /// <summary>
        /// The collection is stored by reference, so a notification fires only when a different
        /// collection is assigned. Adding to or removing from the current collection raises nothing
        /// from this class.
        /// </summary>
        public ICollection<GeoProjectionParameter> ProjectionParas
        {
            get { return _projectionParas; }
            set
            {
                Set(ref _projectionParas, value);
            }

        }

        //地理坐标系名称
        private string _geoCSName;
        public string GeoCSName
        {
            get { return _geoCSName; }
            set
            {
                Set(ref _geoCSName, value);
            }

        }

        //地理坐标系的初始子午线名称
        private string _primem;
        public string Primem
        {
            get { return _primem; }
            set
            {
                Set(ref _primem, value);
            }

        }

        //初始子午线经度，单位为度
        private double _positiveLongitude;
        public double PositiveLongitude
        {
            get { return _positiveLongitude; }
            set
            {
                Set(ref _positiveLongitude, value);
            }

        }

        //地理坐标系的基准面
        private string _datum;
        public string Datum
        {
            get { return _datum; }
            set
            {
                Set(ref _datum, value);
            }

        }

        //所属椭球体
        private string _spheroId;
        public string SpheroId
        {
            get { return _spheroId; }
            set
            {
                Set(ref _spheroId, value);
            }

        }

        //长半轴
        private double _longHalfAxis;
        public double LongHalfAxis
        {
            get { return _longHalfAxis; }
            set
            {
                Set(ref _longHalfAxis, value);
            }

        }

        //短半轴
        private double _shortHalfAxis;
        public double ShortHalfAxis
        {
            get { return _shortHalfAxis; }
            set
            {
                Set(ref _shortHalfAxis, value);
            }

        }

        //扁率
        private double _oblateness;
        /// <summary>
        /// Stored independently of LongHalfAxis and ShortHalfAxis. No setter recomputes any of the
        /// three from the others, so whoever fills them decides whether they agree.
        /// </summary>
        public double Oblateness
        {
            get { return _oblateness; }
            set
            {
                Set(ref _oblateness, value);
            }

        }



    }
}
