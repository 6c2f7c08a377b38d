using NorteTo.Objects;

namespace NorteTo.UI
{
	/// <summary>
	/// The articles of a grouping: those whose cparentid is the cboid of the parent article iid.
	/// Membership is written as the article editor's "Artikelen groeperen" does.
	/// </summary>
	public class ClusterManager : ArticleLinks
	{
		private int parentIid;
		private string parentBoid;

		public ClusterManager(NorteTo.Objects.Shop shop, int iid) : base(shop)
		{
			this.parentIid = iid;
			this.parentBoid = shop.db.GetValueString("articles", "cboid", "iid=?", iid);
			this.Text = "Artikelen in groepering " + this.parentBoid;
		}

		protected override DataReader QueryArticles()
		{
			return this.shop.db.Query("SELECT iid, cboid, cdescshort FROM articles WHERE cparentid=? AND cparentid<>'' AND !ldeleted ORDER BY cboid", this.parentBoid);
		}

		protected override void AddArticle(string cboid)
		{
			this.shop.db.QueryScalar("UPDATE articles SET ldirty=.T.,lparent=.T.,cparentid='' WHERE iid=?", this.parentIid);
			this.shop.db.QueryScalar("UPDATE articles SET ldirty=.T.,lparent=.F.,cparentid=? WHERE cboid=? AND !ldeleted", this.parentBoid, cboid);
		}

		protected override void RemoveArticle(int id)
		{
			this.shop.db.QueryScalar("UPDATE articles SET ldirty=.T.,cparentid='' WHERE iid=?", id);
		}
	}
}
