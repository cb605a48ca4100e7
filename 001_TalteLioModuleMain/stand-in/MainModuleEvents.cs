// Stand-in for src/MainModule.cs while that file is out of the build (the seven-screens issue
// brings it in): only its nested events, which the view models publish and subscribe to.
// The csproj drops this file as soon as MainModule.cs is compiled; delete both then.
using System;
using Microsoft.Practices.Prism.Events;

namespace TalteLio.ModuleMain
{
    public class MainModule
    {
        public class DisplayMappingsEvent : CompositePresentationEvent<Guid> { };
        public class DisplayMappingRequirementsEvent : CompositePresentationEvent<Guid> { };
        public class DisplayMappingImagesEvent : CompositePresentationEvent<Guid> { };
        public class DisplayEntityAttributesEvent : CompositePresentationEvent<Guid> { };
        public class RulesChangedEvent : CompositePresentationEvent<String> { };
        public class RequirementsChangedEvent : CompositePresentationEvent<String> { };
        public class EntitiesChangedEvent : CompositePresentationEvent<String> { };
        public class DataTypesChangedEvent : CompositePresentationEvent<String> { };
        public class ContextsChangedEvent : CompositePresentationEvent<String> { };
        public class MappingDocumentsChangedEvent : CompositePresentationEvent<String> { };
        public class DbConnectionsChangedEvent : CompositePresentationEvent<String> { };
    }
}
