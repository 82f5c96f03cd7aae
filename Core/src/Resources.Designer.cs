namespace Core {
    /// <summary>
    ///   Een sterk getypeerde bron-klasse, bijvoorbeeld voor het opzoeken van gelokaliseerde tekenreeksen enz.
    /// </summary>
    // Deze klasse is automatisch gegenereerd door de klasse StronglyTypedResourceBuilder
    // class via een hulpprogramma als ResGen of Visual Studio.
    // Als u een lid wilt toevoegen of verwijderen, bewerkt u het .ResX-bestand en voert u vervolgens ResGen
    // opnieuw uit met de optie /str voor C#, of telt u het bestand opnieuw bij opnieuw uit met behulp van Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourneert de in deze klasse gebruikte, in de cache opgeslagen ResourceManager-instantie.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Core.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overschrijft de CurrentUICulture-eigenschap van de huidige thread voor alle
        ///   resource lookups die gebruik maken van deze sterk getypeerde resource-klasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string containing sample event XML.
        /// </summary>
        internal static string EventXml {
            get {
                return ResourceManager.GetString("EventXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SELECT v.ticket_id, ticket_type, v.scanned, timestamp, lastName, firstName, age, gender from visitor v left join scanHistory s on v.ticket_id = s.ticket_id and s.actionid is null where (v.lastName like &apos;%{0}%&apos; or v.firstName like &apos;%{0}%&apos; or v.gender like &apos;%{0}%&apos; or v.age like &apos;%{0}%&apos; or v.ticket_type like &apos;%{0}%&apos; or v.ticket_id like &apos;%{0}%&apos; or v.scanned like &apos;%{0}%&apos; or s.timestamp like &apos;%{0}%&apos;) order by {1}.
        /// </summary>
        internal static string SearchTickets {
            get {
                return ResourceManager.GetString("SearchTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SELECT v.ticket_id, ticket_type, v.scanned, timestamp, lastName, firstName, age, gender from visitor v left join scanHistory s on v.ticket_id = s.ticket_id and s.actionid is null.
        /// </summary>
        internal static string SelectTickets {
            get {
                return ResourceManager.GetString("SelectTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SELECT v.ticket_id, ticket_type, v.scanned, timestamp, lastName, firstName, age, gender from visitor v left join scanHistory s on v.ticket_id = s.ticket_id and s.actionid is null order by {0}.
        /// </summary>
        internal static string SelectTicketsWithOrder {
            get {
                return ResourceManager.GetString("SelectTicketsWithOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string containing sample ticket XML.
        /// </summary>
        internal static string TicketXml {
            get {
                return ResourceManager.GetString("TicketXml", resourceCulture);
            }
        }
    }
}
