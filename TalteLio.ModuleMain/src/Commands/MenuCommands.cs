/*
 * Builds the application's ribbon and menu commands as lazily created singletons: each static
 * property checks its own backing field, constructs an Actipro RibbonCommand on first read and
 * hands back that same cached instance on every later read. Command bindings and UI elements that
 * read a property at different times therefore share one command object. The class holds no
 * instance state, so nothing depends on creating it or on the order in which properties are read.
 */
using System;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace TalteLio.ModuleMain.Commands {
    public class MenuCommands {
        /// <summary>
        /// Each field stays null until its matching property is first read; after that it holds the
        /// one command that property returns for the rest of the process.
        /// </summary>
        static RibbonCommand _applicationExit;
        static RibbonCommand _newDB;
        static RibbonCommand _displayEntities;
        static RibbonCommand _displayMappingDocuments;
        static RibbonCommand _displayRules;
        static RibbonCommand _displayContexts;
        static RibbonCommand _displaySearch;
        static RibbonCommand _displayHistory;
        static RibbonCommand _displayRequirements;
        static RibbonCommand _displayDataTypes;

        static RibbonCommand _dbConnections;
        static RibbonCommand _importDatabase;
        static RibbonCommand _importSchema;

        static RibbonCommand _testRestInterface;
        static RibbonCommand _publishEntity;
        static RibbonCommand _publishMappingDoc;

        static RibbonCommand _help;
        static RibbonCommand _about;

        /// <summary>
        /// The constructor does nothing; every member is static and reachable without an instance.
        /// </summary>
        public MenuCommands() {
        }
    
        /// <summary>
        /// The first read builds the command with six positional arguments (text, owner type, two
        /// strings, null, and an image path under a folder such as Fontawesome or FluentUI); all
        /// later reads skip the null check's branch and return the cached object.
        /// </summary>
        public static RibbonCommand NewDB {
            get {
                if (_newDB == null)
                    _newDB = new RibbonCommand("New Data Model",typeof(Ribbon), "BackstageExtension", null, "NewDBDialog","Fontawesome/FileO_16.png");
                return _newDB;
            }
        }

        /// <summary>
        /// The fifth argument matches NewDB's, but this property still builds a separate
        /// RibbonCommand, so the two are distinct objects and a binding made for one does not cover
        /// the other.
        /// </summary>
        public static RibbonCommand DisplayEntities {
            get {
                if (_displayEntities == null)
                    _displayEntities = new RibbonCommand("Element Explorer", typeof(Ribbon), "ModelExplorerElementExtension", null, "NewDBDialog","Custom/search16");
                return _displayEntities;
            }
        }

        public static RibbonCommand DisplayMappingDocuments {
            get {
                if (_displayMappingDocuments == null)
                    _displayMappingDocuments = new RibbonCommand("Map Explorer", typeof(Ribbon), "ModelExplorerElementExtension", null, "MappingDocumentDisplay", "Fontawesome/GitHub_16.png");
                return _displayMappingDocuments;
            }
        }
        /// <summary>
        /// DisplayRules and most of the explorer properties below pass the same third argument,
        /// ModelExplorerElementExtension; only their text, fifth argument and image differ.
        /// </summary>
        public static RibbonCommand DisplayRules {
            get {
                if (_displayRules == null)
                    _displayRules = new RibbonCommand("Rule Explorer", typeof(Ribbon), "ModelExplorerElementExtension", null, "RulesTreeDisplay", "Fontawesome/Gavel_16.png");
                return _displayRules;
            }
        }
        /// <summary>
        /// Differs from the other explorers in its third argument, ModelExplorerContextExtension.
        /// </summary>
        public static RibbonCommand DisplayContexts {
            get {
                if (_displayContexts == null)
                    _displayContexts = new RibbonCommand("Context Explorer", typeof(Ribbon),"ModelExplorerContextExtension", null, "ContextsTreeDisplay", "Fontawesome/Sitemap_16.png");
                return _displayContexts;
            }
        }
        public static RibbonCommand DisplaySearch {
            get {
                if (_displaySearch == null)
                    _displaySearch = new RibbonCommand("Search Tool",typeof(Ribbon), "ModelExplorerElementExtension", null, "SearchTreeDisplay", "FluentUI/Search_16.png");
                return _displaySearch;
            }
        }
        public static RibbonCommand DisplayHistory {
            get {
                if (_displayHistory == null)
                    _displayHistory = new RibbonCommand("Comment Explorer", typeof(Ribbon), "ModelExplorerElementExtension", null, "CommentsTreeDisplay", "Fontawesome/CommentO_16.png");
                return _displayHistory;
            }
        }
        public static RibbonCommand DisplayRequirements {
            get {
                if (_displayRequirements == null)
                    _displayRequirements = new RibbonCommand("Requirement Explorer", typeof(Ribbon), "ModelExplorerElementExtension", null, "RequirementsTreeDisplay", "Fontawesome/CopyO_16.png");
                return _displayRequirements;
            }
        }
        public static RibbonCommand DisplayDataTypes {
            get {
                if (_displayDataTypes == null)
                    _displayDataTypes = new RibbonCommand("Data Type Explorer", typeof(Ribbon), "ModelExplorerElementExtension", null, "DataTypesTreeDisplay", "Fontawesome/Database_16.png");
                return _displayDataTypes;
            }
        }
        /// <summary>
        /// Here the third argument repeats the display text, DB Connections, instead of naming an
        /// extension string as the explorers do.
        /// </summary>
        public static RibbonCommand DBConnections {
            get {
                if (_dbConnections == null)
                    _dbConnections = new RibbonCommand("DB Connections", typeof(Ribbon), "DB Connections", null, "DBConnections", "Fontawesome/Link_16.png");
                return _dbConnections;
            }
        }

        public static RibbonCommand ImportDatabase {
            get {
                if (_importDatabase == null)
                    _importDatabase = new RibbonCommand("Import Database", typeof(Ribbon), "BackstageExtension", null, "DBImports", "Fontawesome/SignIn_16.png");
                return _importDatabase;
            }
        }
        public static RibbonCommand ImportSchema {
            get {
                if (_importSchema == null)
                    _importSchema = new RibbonCommand("Import Schema", typeof(Ribbon), "ModelExplorerElementExtension", null, "SchemaSelector","Fontawesome/FolderOpen_16.png");
                return _importSchema;
            }
        }

        /// <summary>
        /// The image path has no _16 size suffix, unlike most other Fontawesome paths in this
        /// class.
        /// </summary>
        public static RibbonCommand TestRestInterface {
            get {
                if (_testRestInterface == null)
                    _testRestInterface = new RibbonCommand("Test REST Interface", typeof(Ribbon), "RestInterfaceSelector", null, "RestTest","Fontawesome/Cogs.png");
                return _testRestInterface;
            }
        }
        /// <summary>
        /// PublishEntity and PublishMappingDoc both pass Publish as the fifth argument, yet each
        /// caches its own separate instance, so they remain two commands.
        /// </summary>
        public static RibbonCommand PublishEntity {
            get {
                if (_publishEntity == null)
                    _publishEntity = new RibbonCommand("Submit Entity for Approval", typeof(Ribbon), "ModelExplorerElementExtension", null, "Publish", "Fontawesome/Upload_16.png");
                return _publishEntity;
            }
        }
        /// <summary>
        /// Uses ModelExplorerMapExtension as its third argument and a FluentUI image rather than a
        /// Fontawesome one.
        /// </summary>
        public static RibbonCommand PublishMappingDoc {
            get {
                if (_publishMappingDoc == null)
                    _publishMappingDoc = new RibbonCommand("Publish Mapping Document", typeof(Ribbon), "ModelExplorerMapExtension", null, "Publish","FluentUI/Approval_16.png");
                return _publishMappingDoc;
            }
        }

        /// <summary>
        /// Help and About pass bare words for the last argument rather than a folder/file image
        /// path like the commands above.
        /// </summary>
        public static RibbonCommand Help {
            get {
                if (_help == null)
                    _help = new RibbonCommand("Help", typeof(Ribbon), "Help", null, "Get Help", "Help");
                return _help;
            }
        }
        public static RibbonCommand About {
            get {
                if (_about == null)
                    _about = new RibbonCommand("About", typeof(Ribbon), "About", null, "About", "About");
                return _about;
            }
        }

        /// <summary>
        /// Only this command is built with five arguments and no image path, and it names the owner
        /// type by its full Actipro namespace instead of the short Ribbon form used elsewhere.
        /// </summary>
        public static RibbonCommand ApplicationExit {
            get {
                if (_applicationExit == null)
                    _applicationExit = new RibbonCommand("Close Application", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), "ApplicationExit", null, "Exit");
                return _applicationExit;
            }
        }
    }
}
