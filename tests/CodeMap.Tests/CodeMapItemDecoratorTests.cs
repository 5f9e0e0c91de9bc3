/*
 * Builds Moq mocks of the EnvDTE code model and asks CodeMapItemDecorator.GetImageSource which
 * image a public C# property gets. The mocks are element collections, interfaces with named
 * members, and a property whose parent class implements given interfaces. The test checks that a
 * property named like a member of an implemented interface gets the implementor image. It also
 * checks that two interfaces sharing a short name are both searched, and that a member added to a
 * project interface after one lookup is found on the next.
 */
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using Moq;
using SyvoRix.VELSAZA.CodeMap;
using Xunit;

namespace CodeMap.Tests
{
    /// <summary>The item images: a member that implements one of its class's interfaces gets the implementor image.</summary>
    public class CodeMapItemDecoratorTests
    {
        private const string CSharpLanguage = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}";

        /// <summary>
        /// Count and GetEnumerator return lambdas, so each call reads the list as it is at that
        /// moment; a later AddRange on the list shows up in the next enumeration, which the second
        /// half of the test needs.
        /// </summary>
        private static CodeElements Elements(List<object> items)
        {
            Mock<CodeElements> elements = new Mock<CodeElements>();
            elements.SetupGet(e => e.Count).Returns(() => items.Count);
            elements.Setup(e => e.GetEnumerator()).Returns(() => items.GetEnumerator());
            return elements.Object;
        }

        /// <summary>
        /// Only Name is set up on each member mock.
        /// </summary>
        private static List<object> Members(params string[] names)
        {
            List<object> members = new List<object>();
            foreach (string name in names)
            {
                members.Add(Mock.Of<CodeElement>(m => m.Name == name));
            }
            return members;
        }

        /// <summary>
        /// One mock serves as both CodeElement and CodeInterface through As&lt;&gt;, so the object
        /// enumerated from ImplementedInterfaces can be cast to CodeInterface. Bases gets an empty
        /// collection, so the interface has no base interfaces to search.
        /// </summary>
        private static object Interface(string name, string fullName, vsCMInfoLocation location, List<object> members)
        {
            Mock<CodeElement> element = new Mock<CodeElement>();
            Mock<CodeInterface> codeInterface = element.As<CodeInterface>();
            codeInterface.SetupGet(i => i.Name).Returns(name);
            codeInterface.SetupGet(i => i.FullName).Returns(fullName);
            codeInterface.SetupGet(i => i.InfoLocation).Returns(location);
            codeInterface.SetupGet(i => i.Members).Returns(Elements(members));
            codeInterface.SetupGet(i => i.Bases).Returns(Elements(new List<object>()));
            return element.Object;
        }

        /// <summary>
        /// The class is reached through element.Collection.Parent, and its ImplementedInterfaces
        /// lists the given interfaces in order. Kind, Language and Access make the element a public
        /// property in the language named by CSharpLanguage. The result is the image path.
        /// </summary>
        private static string ImageOfProperty(string name, params object[] interfaces)
        {
            CodeClass codeClass = Mock.Of<CodeClass>(c => c.ImplementedInterfaces == Elements(new List<object>(interfaces)));
            Mock<CodeElement> element = new Mock<CodeElement>();
            element.SetupGet(e => e.Kind).Returns(vsCMElement.vsCMElementProperty);
            element.SetupGet(e => e.Language).Returns(CSharpLanguage);
            element.SetupGet(e => e.Collection).Returns(Mock.Of<CodeElements>(c => c.Parent == codeClass));
            Mock<CodeProperty2> property = element.As<CodeProperty2>();
            property.SetupGet(p => p.Name).Returns(name);
            property.SetupGet(p => p.Access).Returns(vsCMAccess.vsCMAccessPublic);
            return CodeMapItemDecorator.GetImageSource(element.Object);
        }

        [Fact]
        public void ImplementorIsFoundInEachInterfaceAsItIsNow()
        {
            // a generic and a non-generic interface share a short name
            object plain = Interface("IShape", "App.IShape", vsCMInfoLocation.vsCMInfoLocationExternal, Members("Area", "Name", "Draw"));
            // Same Name as plain but a different FullName. Owner exists only here, so Owner
            // getting the implementor image shows this interface is searched and not dropped as a
            // repeat of the first.
            object generic = Interface("IShape", "App.IShape<T>", vsCMInfoLocation.vsCMInfoLocationExternal, Members("Area", "Name", "Owner"));
            Assert.Equal("img\\xproperty-implementor.ico", ImageOfProperty("Owner", plain, generic));
            // Color is in neither interface, so the plain property image comes back.
            Assert.Equal("img\\xproperty.ico", ImageOfProperty("Color", plain, generic));

            // an interface of the project gains a member during the session
            List<object> members = Members("Load", "Save", "Count");
            // Unlike the two above, this interface's InfoLocation is vsCMInfoLocationProject.
            object store = Interface("IStore", "App.IStore", vsCMInfoLocation.vsCMInfoLocationProject, members);
            Assert.Equal("img\\xproperty-implementor.ico", ImageOfProperty("Count", store));
            // Size goes into the same list the mocked Members collection enumerates, so the next
            // lookup sees four members. The implementor image for Size shows the members are read
            // again rather than kept from the first lookup.
            members.AddRange(Members("Size"));
            Assert.Equal("img\\xproperty-implementor.ico", ImageOfProperty("Size", store));
        }
    }
}
