CREATE TABLE keys (table C(20), key I);
CREATE TABLE syncqueue (iid I, table C(20), command C(10));
CREATE TABLE files (iid I, cfqfn M, cfilename C(254), chash C(32), mextra M, ctable C(20), ldirty L, ldeleted L, dmodified T, limport L, ldirtybo L);
CREATE TABLE boidchange (iid I, ctable C(20), cfield C(20), coldvalue C(25), cnewvalue C(25), ddate T, ldirty L, ldeleted L);
CREATE TABLE customers (iid I, cboid C(25),
	cemailaddr C(100), ccurcode C(3), ccompname C(100), cjobtitle C(50), cinitials C(20), cfirstname C(50), cmiddlenam C(20), clastname C(100), cgender C(1),
	caddress1 C(100), caddress2 C(100), ccity C(50), czipcode C(10), cstate C(50), ccountry C(50),
	cpoboxno C(20), cpoboxcity C(50), cpoboxzipc C(10), cpoboxstat C(50), cpoboxcoun C(50),
	cphonenumb C(30), cfaxnumber C(30), cmobilepho C(30), cvatcode C(5),
	cdeladdres C(100), cdeladdre2 C(100), cdelcity C(50), cdelzipcod C(10), cdelstate C(50), cdelcountr C(50),
	lshowvat L, cgroup C(20), ckvknr C(20), ckvkcity C(50), cbtwnr C(20),
	cextra1 C(100), cextra2 C(100), cextra3 C(100), cextra4 C(100), cextra5 C(100), cextra6 C(100), cextra7 C(100), cextra8 C(100), cextra9 C(100), cextra10 C(100),
	ccntrycode C(3), clangcode C(2), cbanknr C(30), cbankname C(50), cdelname C(100), mstatus M, cpaycond C(20),
	dcreated T, dmodified T,
	ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE customers_shadow (iid I, cboid C(25), cstatus C(10), cstatusdata C(25), ldeleted L,
	cemailaddr C(100), ccurcode C(3), ccompname C(100), cjobtitle C(50), cinitials C(20), cfirstname C(50), cmiddlenam C(20), clastname C(100), cgender C(1),
	caddress1 C(100), caddress2 C(100), ccity C(50), czipcode C(10), cstate C(50), ccountry C(50),
	cpoboxno C(20), cpoboxcity C(50), cpoboxzipc C(10), cpoboxstat C(50), cpoboxcoun C(50),
	cphonenumb C(30), cfaxnumber C(30), cmobilepho C(30), cvatcode C(5),
	cdeladdres C(100), cdeladdre2 C(100), cdelcity C(50), cdelzipcod C(10), cdelstate C(50), cdelcountr C(50),
	lshowvat L, cgroup C(20), ckvknr C(20), ckvkcity C(50), cbtwnr C(20),
	cextra1 C(100), cextra2 C(100), cextra3 C(100), cextra4 C(100), cextra5 C(100), cextra6 C(100), cextra7 C(100), cextra8 C(100), cextra9 C(100), cextra10 C(100),
	ccntrycode C(3), clangcode C(2), cbanknr C(30), cbankname C(50), cdelname C(100), mstatus M, cpaycond C(20),
	dcreated T, dmodified T);
CREATE TABLE orders (iid I, dorder T, ccustboid C(25), cdeladdres C(100), cdeladdr2 C(100), cdelcity C(50), cdelstate C(50), cdelcountr C(50), cdelzipcod C(10),
	nsubtotal N(12,2), nvattax N(12,2), ndiscount N(12,2), ipayordid I, crefnr C(50), cremarks M, cpaymethod C(30), cpaystatus C(30),
	ccntrycode C(3), ctdpayid C(50), ctdpaykey C(50), cpaysubmet C(30), mpaystatus M, cpayordid C(50), cdelname C(100), ddelivery T,
	nordiscprc N(6,2), ccurcode C(3), dcreated T, dmodified T,
	ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE orders_shadow (iid I, cstatus C(10), cstatusdata C(25), ldeleted L, dorder T, ccustboid C(25), cdeladdres C(100), cdeladdr2 C(100), cdelcity C(50), cdelstate C(50), cdelcountr C(50), cdelzipcod C(10),
	nsubtotal N(12,2), nvattax N(12,2), ndiscount N(12,2), ipayordid I, crefnr C(50), cremarks M, cpaymethod C(30), cpaystatus C(30),
	ccntrycode C(3), ctdpayid C(50), ctdpaykey C(50), cpaysubmet C(30), mpaystatus M, cpayordid C(50), cdelname C(100), ddelivery T,
	nordiscprc N(6,2), ccurcode C(3), dcreated T, dmodified T);
CREATE TABLE orderlines (iid I, iorderid I, cartboid C(25), cdescshort C(100), mdesc M, nquantity N(12,3), nunitprice N(12,4), nunitvat N(12,4), ndiscount N(12,2),
	nprice N(12,2), nvat N(12,2), cvatcode C(5), nvatrate N(5,2), dcreated T, dmodified T);
CREATE TABLE orderlines_shadow (iid I, iorderid I, cartboid C(25), cdescshort C(100), mdesc M, nquantity N(12,3), nunitprice N(12,4), nunitvat N(12,4), ndiscount N(12,2),
	nprice N(12,2), nvat N(12,2), cvatcode C(5), nvatrate N(5,2));
CREATE TABLE articles (iid I, cboid C(25), cdescshort C(100), cparentid C(25), lparent L, lautocreat L, cimage C(254), cfile C(254), mfiles M, dcreated T, dmodified T, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE art_webgrp (iid I, cartid C(25), iwebgrp I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE ext_art_webgrp (iid I, cartid C(25), iwebgrp I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE props_artxval (iid I, cartid C(25), iprop I, ival I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE props_ext_artxval (iid I, cartid C(25), iprop I, ival I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE props (iid I, cdesc C(100), ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE props_val (iid I, cdesc C(100), ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE webgroups (iid I, iparent I, irank I, ibitpos I, cdesc C(100), cartgroup C(254), lexpandmgi L,
	dcreated T, dmodified T, dshow T, dexpire T, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE customerdiscounts (iid I, cboid C(25), ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE delivery (iid I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE orderupdates (iid I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE art_couplings (iid I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE art_favorites (iid I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE artgroups (iid I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE vatcodes (iid I, ldirty L, ldeleted L, ldirtybo L, limport L, chash C(32));
CREATE TABLE customartgroup (iid I, cboid C(25), cdesc C(100), marticles M, ldirty L, ldeleted L, ldirtybo L);
CREATE TABLE art_clust (ldirty L);
CREATE TRIGGER art_webgrp_iid AFTER INSERT ON art_webgrp WHEN NEW.iid IN (0, -1) BEGIN UPDATE art_webgrp SET iid = CASE NEW.iid WHEN 0 THEN (SELECT MAX(iid) FROM art_webgrp) + 1 ELSE (SELECT MIN(iid) FROM art_webgrp) - 1 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER ext_art_webgrp_iid AFTER INSERT ON ext_art_webgrp WHEN NEW.iid IN (0, -1) BEGIN UPDATE ext_art_webgrp SET iid = CASE NEW.iid WHEN 0 THEN (SELECT MAX(iid) FROM ext_art_webgrp) + 1 ELSE (SELECT MIN(iid) FROM ext_art_webgrp) - 1 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER props_artxval_iid AFTER INSERT ON props_artxval WHEN NEW.iid IN (0, -1) BEGIN UPDATE props_artxval SET iid = CASE NEW.iid WHEN 0 THEN (SELECT MAX(iid) FROM props_artxval) + 1 ELSE (SELECT MIN(iid) FROM props_artxval) - 1 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER props_ext_artxval_iid AFTER INSERT ON props_ext_artxval WHEN NEW.iid IN (0, -1) BEGIN UPDATE props_ext_artxval SET iid = CASE NEW.iid WHEN 0 THEN (SELECT MAX(iid) FROM props_ext_artxval) + 1 ELSE (SELECT MIN(iid) FROM props_ext_artxval) - 1 END WHERE rowid = NEW.rowid; END;
INSERT INTO keys (table, key) VALUES ('DBVersion', 17);
