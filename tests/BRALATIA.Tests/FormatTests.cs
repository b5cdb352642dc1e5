/*
 * Checks how TextAndHTMLFormat turns a report and its entries into text. Write calls
 * PrepareTemplate, which must succeed, before WriteReport. An empty Template File picks the
 * built-in HTML or plain-text template by Text Style. A path names an XSLT stylesheet applied to
 * the entries as XML. Validate and PrepareTemplate are also checked for an empty name and for a
 * missing property or file.
 */
using System;
using System.IO;
using BRALATIA.Format;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using Xunit;

namespace BralatiaTests
{
	public class FormatTests
	{
		static readonly Entry[] Entries = {
			TestUtil.NewEntry("db1", "$/Proj/a.cs", "Checked in", "alice", DateTime.Now),
			TestUtil.NewEntry("db1", "$/Proj/b.cs", "Added", "bob", DateTime.Now) };

		static TextAndHTMLFormat NewFormat(string textStyle, string templateFile)
		{
			TextAndHTMLFormat format = new TextAndHTMLFormat();
			format.Name = "format";
			format.Properties.Add("Text Style", textStyle);
			format.Properties.Add("Template File", templateFile);
			return format;
		}

		static string Write(TextAndHTMLFormat format)
		{
			Report report = new Report();
			report.Name = "Nightly";
			Assert.True(format.PrepareTemplate());
			return format.WriteReport(report, Entries);
		}

		[Fact]
		public void DefaultHtmlTemplateListsEntriesInATable()
		{
			string html = Write(NewFormat("HTML", ""));
			Assert.Contains("<table", html);
			Assert.Contains("Nightly", html);
			Assert.Contains("<td>$/Proj/a.cs</td>", html);
			Assert.Contains("<td>bob</td>", html);
			Assert.Contains("<td>Added</td>", html);
			Assert.Contains("<td>comment of $/Proj/b.cs</td>", html);
		}

		[Fact]
		public void DefaultTextTemplateWritesPlainText()
		{
			string text = Write(NewFormat("PlainText", ""));
			Assert.DoesNotContain("<", text);
			Assert.Contains("Report: Nightly", text);
			// Each field goes on its own CRLF-ended line, in the order Path, Version, User.
			Assert.Contains("Path: $/Proj/a.cs\r\nVersion: 1\r\nUser: alice", text);
			Assert.Contains("Action: Added", text);
		}

		[Fact]
		public void TemplateFileIsUsedWhenSet()
		{
			string xslt = Path.Combine(TestUtil.TempDir(), "users.xslt");
			// The stylesheet writes each entry element's user attribute in brackets. The output
			// "[...][...]" shows WriteReport's XML holds one entry element per entry, in array
			// order, and that the file replaces the HTML template.
			File.WriteAllText(xslt, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
				"<xsl:output method=\"text\"/><xsl:template match=\"/\"><xsl:for-each select=\"//entry\">[<xsl:value-of select=\"@user\"/>]</xsl:for-each>" +
				"</xsl:template></xsl:stylesheet>");
			Assert.Equal("[alice][bob]", Write(NewFormat("HTML", xslt)));
		}

		[Fact]
		public void PrepareTemplateRefusesFormatWithoutTemplateFileProperty()
		{
			TextAndHTMLFormat format = new TextAndHTMLFormat();
			format.Properties.Add("Text Style", "HTML");
			// Template File is missing entirely, not just empty, and PrepareTemplate refuses it.
			Assert.False(format.PrepareTemplate());
		}

		[Fact]
		public void ValidateReportsEmptyNameAndMissingTemplate()
		{
			TextAndHTMLFormat format = NewFormat("HTML", "");
			Assert.Equal("", format.Validate());
			format.Name = "";
			Assert.Equal("Format name can not be empty.", format.Validate());
			// A template path to a file that does not exist fails validation even with a valid
			// name.
			format = NewFormat("HTML", Path.Combine(TestUtil.TempDir(), "missing.xslt"));
			Assert.Equal("Template file does not exist.", format.Validate());
		}
	}
}
