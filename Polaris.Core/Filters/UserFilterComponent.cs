/*
 * Combines the user's own filter with a second component loaded from the profile's XML filter.
 * Both are registered at construction, FilterQuery is passed to both, and SQLFilter ANDs their
 * conditions. The profile part is not in XMLFilter, and setting XMLFilter does not clear it.
 */
using RepGestionSQL;
using TemplateObjet.ParamsControl;

namespace Filters
{
    // Filtre d'un utilisateur : son SQLFilter inclut toujours la restriction de son profil (IParamsValues.XmlFilter).
    public class UserFilterComponent : FilterComponent
    {
        public readonly ISqlConnectionsPool Pool;
        public readonly IParamsValues Params;
        private readonly FilterComponent _Profil = new FilterComponent();

        public UserFilterComponent(ISqlConnectionsPool Pool, IParamsValues Params, string XmlFilter)
        {
            this.Pool = Pool;
            this.Params = Params;
            RegisterAllFilters();
            _Profil.RegisterAllFilters();
            _Profil.XMLFilter = Params == null ? "" : Params.XmlFilter;
            this.XMLFilter = XmlFilter;
        }

        public override string SQLFilter
        {
            get
            {
                string user = base.SQLFilter;
                string profil = _Profil.SQLFilter;
                // If either side is "", the other is returned alone; "(a)" and "(b)" give "(a) AND
                // (b)".
                if (user == "" || profil == "")
                    return user + profil;
                return user + " AND " + profil;
            }
        }

        public override void FilterQuery(string Query)
        {
            base.FilterQuery(Query);
            _Profil.FilterQuery(Query);
        }
    }
}
