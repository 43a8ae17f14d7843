// Stand-in for the Unity configuration package (Microsoft.Practices.Unity.Configuration), which no
// served package holds. It reads only what MainComponent uses: the section's <container> with its
// <register type="..." mapTo="..." name="..."/> elements (assembly-qualified type names), and on
// Configure registers each one on the given Unity container.
namespace Microsoft.Practices.Unity.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Xml;
    using System.Xml.Linq;
    using global::Unity;

    public class UnityConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The registrations in document order: type, mapTo and name.
        /// </summary>
        private readonly List<string[]> registrations = new List<string[]>();

        /// <summary>
        /// Reads the section by local names, so the usual Unity xmlns on the section is accepted.
        /// </summary>
        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            XElement section = (XElement)XNode.ReadFrom(reader);
            foreach (XElement container in section.Elements())
            {
                if (container.Name.LocalName != "container")
                {
                    continue;
                }
                foreach (XElement register in container.Elements())
                {
                    if (register.Name.LocalName == "register")
                    {
                        registrations.Add(new string[]
                        {
                            (string)register.Attribute("type"),
                            (string)register.Attribute("mapTo"),
                            (string)register.Attribute("name")
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Registers every configured type on the container under its name, mapped to mapTo.
        /// </summary>
        public void Configure(IUnityContainer container)
        {
            foreach (string[] registration in registrations)
            {
                container.RegisterType(Type.GetType(registration[0], true), Type.GetType(registration[1], true), registration[2]);
            }
        }
    }
}
