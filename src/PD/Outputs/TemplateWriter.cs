/*
 * Parse first turns the template into a tree of literal text, value nodes and block nodes,
 * checking that blocks close in the order they opened. Render then walks that tree against the
 * document. Text is copied as it is and values are escaped. The sections and slides blocks repeat
 * their children with a new Scope per item, and any other block acts as a condition on a value.
 * Every Scope made during one Write shares a single slide counter, so slide numbers keep rising
 * across sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PD.Core.Models;

namespace PD.Outputs
{
    /// <summary>
    /// Fills a text template with a document. Placeholders: {{document.title}}, {{document.name}},
    /// {{document.author}}, {{document.description}}, {{document.date}}, {{section.title}},
    /// {{section.number}}, {{slide.title}}, {{slide.description}}, {{slide.number}} (counted through the
    /// document), {{slide.image}} (the link imageLink gives). Blocks: {{#sections}}...{{/sections}} repeats per
    /// section, {{#slides}}...{{/slides}} per slide (of the section, or of the document outside a section);
    /// any other {{#name}}...{{/name}} is written only when the value name is not empty. Values are XML-escaped.
    /// </summary>
    public static class TemplateWriter
    {
        /// <summary>
        /// Group 1 is the block sign ('#' opens, '/' closes, empty for a value) and group 2 is a
        /// name made of word characters and dots; for example, {{#slides}} gives '#' and 'slides'.
        /// A tag with spaces inside the braces does not match and stays as literal text.
        /// </summary>
        private static readonly Regex Tag = new Regex(@"\{\{([#/]?)([\w.]+)\}\}");

        /// <summary>
        /// A null Name marks literal Text, and a Name with null Children marks a value. A Name with
        /// Children marks a block. The parse root is a block with a null Name.
        /// </summary>
        private class Node
        {
            public string Text;
            public string Name;
            public List<Node> Children;
        }

        /// <summary>
        /// Holds what a part of the template can see: the document, the current section and slide
        /// with their numbers, and the slide's image link. Entering a block builds a new Scope
        /// instead of changing this one, so values outside the block are unaffected.
        /// </summary>
        private class Scope
        {
            public Document Document;
            public Section Section;
            public int SectionNumber;
            public Slide Slide;
            public int SlideNumber;
            public string ImageLink;
            public Func<Slide, string> GetImageLink;
            /// <summary>
            /// A one-element array, so every copied Scope points at the same counter; for example,
            /// two sections with 2 and 3 slides number their slides 1–2 and 3–5.
            /// </summary>
            public int[] SlideCounter;
        }

        public static string Write(Document document, string templateText, Func<Slide, string> imageLink)
        {
            var sb = new StringBuilder();
            var scope = new Scope { Document = document, GetImageLink = imageLink, SlideCounter = new int[1] };
            Render(Parse(templateText), scope, sb);
            return sb.ToString();
        }

        private static List<Node> Parse(string text)
        {
            var stack = new Stack<Node>();
            var root = new Node { Children = new List<Node>() };
            var current = root;
            int pos = 0;
            foreach (Match m in Tag.Matches(text))
            {
                // Adds the text between the previous tag and this one, possibly empty, before
                // handling the tag, so literal text keeps its place.
                current.Children.Add(new Node { Text = text.Substring(pos, m.Index - pos) });
                pos = m.Index + m.Length;
                string name = m.Groups[2].Value;
                switch (m.Groups[1].Value)
                {
                    case "#":
                        var block = new Node { Name = name, Children = new List<Node>() };
                        current.Children.Add(block);
                        stack.Push(current);
                        current = block;
                        break;
                    case "/":
                        // A closing tag must name the innermost open block. The root's Name is
                        // null, so a close with no open block always throws.
                        if (current.Name != name)
                        {
                            throw new FormatException(String.Format("Template: {{{{/{0}}}}} closes no open block.", name));
                        }
                        current = stack.Pop();
                        break;
                    default:
                        current.Children.Add(new Node { Name = name });
                        break;
                }
            }
            // If a block is still open at the end, current is that block, and its name goes into
            // the message.
            if (current != root)
            {
                throw new FormatException(String.Format("Template: block {0} is not closed.", current.Name));
            }
            // Adds the text after the last tag, which is the whole text when the template has no
            // tags.
            current.Children.Add(new Node { Text = text.Substring(pos) });
            return root.Children;
        }

        /// <summary>
        /// The sections and slides names are tested before the generic condition, so blocks with
        /// those names always loop and never act as conditions.
        /// </summary>
        private static void Render(List<Node> nodes, Scope scope, StringBuilder sb)
        {
            foreach (var node in nodes)
            {
                if (node.Name == null)
                {
                    sb.Append(node.Text);
                }
                else if (node.Children == null)
                {
                    // Escape turns &, <, >, quotes and apostrophes into entities; a null value
                    // writes nothing.
                    sb.Append(SecurityElement.Escape(GetValue(node.Name, scope) ?? String.Empty));
                }
                else if (node.Name == "sections")
                {
                    // Each section gets a fresh Scope numbered from 1. No slide is set at this
                    // level, so slide values directly inside a sections block are empty.
                    var sections = scope.Document.Sections ?? new Section[0];
                    for (int i = 0; i < sections.Length; i++)
                    {
                        Render(node.Children, Enter(scope, sections[i], i + 1), sb);
                    }
                }
                else if (node.Name == "slides")
                {
                    // Inside a sections block this takes only that section's slides; outside, it
                    // takes every slide of every section in order. A null Slides array counts as
                    // empty.
                    var slides = scope.Section != null
                        ? scope.Section.Slides ?? new Slide[0]
                        : (scope.Document.Sections ?? new Section[0]).SelectMany(s => s.Slides ?? new Slide[0]);
                    foreach (var slide in slides)
                    {
                        // Builds a fresh scope for each slide that carries the current section. It
                        // then adds the slide, its running number (pre-incremented, so the first
                        // slide of a Write is 1) and its image link. The link is computed once per
                        // slide, and only if a link function was given.
                        var inner = Enter(scope, scope.Section, scope.SectionNumber);
                        inner.Slide = slide;
                        inner.SlideNumber = ++scope.SlideCounter[0];
                        inner.ImageLink = scope.GetImageLink == null ? null : scope.GetImageLink(slide);
                        Render(node.Children, inner, sb);
                    }
                }
                else if (!String.IsNullOrEmpty(GetValue(node.Name, scope)))
                {
                    // A conditional block renders its children with the same scope; for example,
                    // {{#slide.description}} inside a slides block shows only for slides that have
                    // notes.
                    Render(node.Children, scope, sb);
                }
            }
        }

        /// <summary>
        /// The new scope leaves Slide, SlideNumber and ImageLink unset; the slides loop fills them
        /// in afterwards.
        /// </summary>
        private static Scope Enter(Scope scope, Section section, int number)
        {
            return new Scope
            {
                Document = scope.Document,
                Section = section,
                SectionNumber = number,
                GetImageLink = scope.GetImageLink,
                SlideCounter = scope.SlideCounter
            };
        }

        private static string GetValue(string name, Scope scope)
        {
            var doc = scope.Document;
            var options = doc.Options;
            switch (name)
            {
                case "document.title":
                    // Falls back to the document name when the options or their Title are missing
                    // or empty.
                    return options != null && !String.IsNullOrEmpty(options.Title) ? options.Title : doc.Name;
                case "document.name":
                    return doc.Name;
                case "document.author":
                    return options == null ? null : options.AuthorName;
                case "document.description":
                    return options == null ? null : options.Description;
                case "document.date":
                    // Formatted as a four-digit year, two-digit month and two-digit day joined by
                    // dashes.
                    return options == null ? null : options.LastChangedAt.ToString("yyyy-MM-dd");
                case "section.title":
                    return scope.Section == null ? null : scope.Section.Title;
                case "section.number":
                    // The 1-based position of the section in Document.Sections.
                    return scope.Section == null ? null : scope.SectionNumber.ToString();
                case "slide.title":
                    return scope.Slide == null ? null : scope.Slide.Title;
                case "slide.description":
                    return scope.Slide == null ? null : NotesText(scope.Slide.Description);
                case "slide.number":
                    return scope.Slide == null ? null : scope.SlideNumber.ToString();
                case "slide.image":
                    return scope.ImageLink;
                default:
                    // Unknown names give null: as values they write nothing, and as blocks their
                    // content is skipped.
                    return null;
            }
        }

        /// <summary>
        /// The notes box stores its text as a FlowDocument: its paragraphs' text, one line each. A plain
        /// description is returned as it is.
        /// </summary>
        private static string NotesText(string description)
        {
            if (description == null || !description.TrimStart().StartsWith("<FlowDocument", StringComparison.Ordinal))
            {
                return description;
            }
            // Text that starts with <FlowDocument but is not well-formed XML makes Parse throw,
            // and that exception leaves Write. Paragraphs are matched in the root's own namespace.
            // Each paragraph's Value joins all of its text runs with no separator.
            var root = XElement.Parse(description);
            return String.Join("\n", root.Descendants(root.Name.Namespace + "Paragraph").Select(p => p.Value));
        }
    }
}
