/*
 * Plain data for assets: ResourceInfo names a resource by id, name, type, content kind and URI.
 * PreviewInfo adds a height and width, and SoundInfo ties a resource to an event name.
 */
using System;

namespace Ralvitra.Services.Model
{
    public class PreviewInfo
    {
        public ResourceInfo Resource {get; set;}
        public int Height { get; set; }
        public int Width { get; set; }
    }

    public class ResourceInfo
    {
        public string Id {get; set;}
        public string Name {get; set;}
        public ResourceType Type {get; set;}
        public ContentType Content {get; set;}
        public string Uri { get; set; }
    }

    public class SoundInfo
    {
        public ResourceInfo Resource {get; set;}
        public string EventName { get; set; }
    }
}
