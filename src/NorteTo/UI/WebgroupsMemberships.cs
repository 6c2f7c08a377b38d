using NorteTo.Objects;

namespace NorteTo.UI
{
	/// <summary>
	/// The articles linked to one web group through art_webgrp; links with a negative iid are
	/// derived from clusters on every sync and are not shown.
	/// </summary>
	public class WebgroupsMemberships : ArticleLinks
	{
		private int webgroup;

		public WebgroupsMemberships(NorteTo.Objects.Shop shop, int webgroupiid) : base(shop)
		{
			this.webgroup = webgroupiid;
			this.Text = "Artikelen in webgroep " + shop.db.GetValueString("webgroups", "cdesc", "iid=?", webgroupiid);
		}

		protected override DataReader QueryArticles()
		{
			return this.shop.db.Query("SELECT art_webgrp.iid, art_webgrp.cartid, articles.cdescshort FROM art_webgrp LEFT JOIN articles ON articles.cboid=art_webgrp.cartid AND ! articles.ldeleted WHERE art_webgrp.iwebgrp=? AND ! art_webgrp.ldeleted AND art_webgrp.iid>=0 ORDER BY art_webgrp.cartid", this.webgroup);
		}

		protected override void AddArticle(string cboid)
		{
			if (this.shop.db.CountRecords("art_webgrp", "cartid=? AND iwebgrp=? AND !ldeleted", cboid, this.webgroup) == 0)
			{
				this.shop.db.QueryScalar("INSERT INTO art_webgrp (iid,cartid,iwebgrp,ldirty,ldeleted) VALUES (?,?,?,.T.,.F.)", 0, cboid, this.webgroup);
			}
		}

		protected override void RemoveArticle(int id)
		{
			this.shop.db.QueryScalar("UPDATE art_webgrp SET ldeleted=.T.,ldirty=.T. WHERE iid=?", id);
		}
	}
}
