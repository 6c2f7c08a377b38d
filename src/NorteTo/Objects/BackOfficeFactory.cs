/*
 * Chooses a back-office adapter from the text of the backofficetype node in the settings. The
 * values csv, xml and xls each map to an adapter that receives the same shop, table, settings and
 * feedback handler.
 */
using System;
using MelriNor.Xml;
using NorteTo.Interfaces;

namespace NorteTo.Objects
{
    public static class BackOfficeFactory
    {
        public static BackOffice CreateBackOffice(Shop shop, Table table, Node xml, IFeedbackHandler fbh)
        {
            Node boNode = xml.FindNode("backofficetype");

            if (boNode != null)
            {
                switch(boNode.InnerText)
                {
                    case "csv":
                        return new BackOffices.BackOfficeCSV(shop, table, xml, fbh);
                    case "xml":
                        return new BackOffices.BackOfficeXML(shop, table, xml, fbh);
                    case "xls":
                        return new BackOffices.BackOfficeXLS(shop, table, xml, fbh);
                }
            }
            // Reached when the node is missing or its text matches no case exactly, including
            // differences in case.
            throw new Exception("Unsupported Backoffice type");
        }
    }

}
