namespace EvnoTec.ZaldeLix.Windows.Features.PointCloud.PointCloudColorMapping;

using System.Dynamic;
using System.Linq.Expressions;

public partial class MObject
{
    /// <summary>Dynamic access binds to the object's own members, as for any object.</summary>
    public DynamicMetaObject GetMetaObject(Expression parameter)
    {
        return new DynamicMetaObject(parameter, BindingRestrictions.GetTypeRestriction(parameter, GetType()), this);
    }
}
