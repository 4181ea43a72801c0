/*
 * Turns stored template text into formatting delegates for posts, comments and messages, and
 * applies them on request. The constructor loads five templates of each kind through the
 * persistence manager and parses each one once with TemplateParser. It then registers for updates
 * to the same fifteen IDs, so FileUpdated can swap in a freshly parsed delegate. Template picks
 * the list by the runtime type of the context and a 1-based variant, then normalizes the output
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;

namespace reddit_for_blind.Managers
{
	public class TemplateManager : ITemplateManager, IPersistedMonitor<string>
	{
		private readonly IPersistenceManager persistenceManager;

		/// <summary>
		/// Each list holds five delegates, with index 0 for the kind's _1 ID. FileUpdated replaces
		/// entries in place and does not change the count.
		/// </summary>
		private List<Func<PostTemplateContext, string>> PostTemplators;
		private List<Func<CommentTemplateContext, string>> CommentTemplators;
		private List<Func<MessageTemplateContext, string>> MessageTemplators;

		public TemplateManager(IPersistenceManager persistenceManager)
		{
			this.persistenceManager = persistenceManager;
			// Range(start, 5) relies on the five IDs of each kind being consecutive enum values,
			// the same assumption the Is...Template range checks make.
			PostTemplators = Enumerable.Range(
						(int)PersistedID.PostTemplate1,
						5)
						.Cast<PersistedID>()
						.Select(LoadPostTemplate)
						.ToList();
			CommentTemplators = Enumerable.Range(
						(int)PersistedID.CommentTemplate1,
						5)
						.Cast<PersistedID>()
						.Select(LoadCommentTemplate)
						.ToList();
			MessageTemplators = Enumerable.Range(
						(int)PersistedID.MessageTemplate1,
						5)
						.Cast<PersistedID>()
						.Select(LoadMessageTemplate)
						.ToList();
			// Registration comes after all three lists are filled, so an update callback has slots
			// to replace.
			var persistedIDs = Enumerable.Range(
						(int)PersistedID.PostTemplate1,
						5)
						.Concat(Enumerable.Range(
						(int)PersistedID.CommentTemplate1,
						5))
						.Concat(Enumerable.Range(
						(int)PersistedID.MessageTemplate1,
						5))
						.Cast <PersistedID>();
			foreach (var id in persistedIDs)
			{
				persistenceManager.RegisterOnUpdate(id, this);
			}
		}

		public Func<PostTemplateContext, string> LoadPostTemplate(PersistedID id)
		{
			return TemplateParser.ParsePostTemplate(persistenceManager.Load<string>(id));
		}

		public Func<CommentTemplateContext, string> LoadCommentTemplate(PersistedID id)
		{
			return TemplateParser.ParseCommentTemplate(persistenceManager.Load<string>(id));
		}

		public Func<MessageTemplateContext, string> LoadMessageTemplate(PersistedID id)
		{
			return TemplateParser.ParseMessageTemplate(persistenceManager.Load<string>(id));
		}

		/// <summary>
		/// variant is 1-based: variant 3 calls entry [2], and a value outside 1 to 5 makes the list
		/// indexer throw ArgumentOutOfRangeException. A null thing matches none of the type tests
		/// and ends in the InvalidOperationException.
		/// </summary>
		public string Template(object thing, int variant)
		{
			string constructedText = null;
			var templated = false;
			if (thing is PostTemplateContext postContext)
			{
				constructedText = PostTemplators[variant - 1](postContext);
				templated = true;
			}

			if (thing is CommentTemplateContext commentContext)
			{
				constructedText = CommentTemplators[variant - 1](commentContext);
				templated = true;
			}

			if (thing is MessageTemplateContext messageContext)
			{
				constructedText = MessageTemplators[variant - 1](messageContext);
				templated = true;
			}

			if (!templated)
			{
				throw new InvalidOperationException("Cannot template object of type " + thing?.GetType());
			}
			// The \r\n alternative is tried first so an existing CRLF stays one break, and
			// "a\n\rb" and "a\nb" both become "a\r\nb".
			var crlf = Regex.Replace(constructedText, @"\r\n|\n\r|\n|\r", "\r\n"); // Normalize crlf
			return Regex.Replace(crlf, "\u200B|\u200C|\u200D|\uFEFF", ""); // Remove zero width white spaces
		}

		private static bool IsPostTemplate(PersistedID id)
		{
			return id >= PersistedID.PostTemplate1 && id <= PersistedID.PostTemplate5;
		}

		private static bool IsCommentTemplate(PersistedID id)
		{
			return id >= PersistedID.CommentTemplate1 && id <= PersistedID.CommentTemplate5;
		}

		private static bool IsMessageTemplate(PersistedID id)
		{
			return id >= PersistedID.MessageTemplate1 && id <= PersistedID.MessageTemplate5;
		}

		/// <summary>
		/// An ID outside all three ranges is ignored. The index is the offset from the kind's _1
		/// ID, so PostTemplate3 replaces PostTemplators[2].
		/// </summary>
		public void FileUpdated(PersistedID id, string newValue)
		{
			var id_int = (int)id;
			if (IsPostTemplate(id))
			{
				PostTemplators[id_int - (int)PersistedID.PostTemplate1] = TemplateParser.ParsePostTemplate(newValue);
			}

			if (IsCommentTemplate(id))
			{
				CommentTemplators[id_int - (int)PersistedID.CommentTemplate1] = TemplateParser.ParseCommentTemplate(newValue);
			}

			if (IsMessageTemplate(id))
			{
				MessageTemplators[id_int - (int)PersistedID.MessageTemplate1] = TemplateParser.ParseMessageTemplate(newValue);
			}
		}
	}
}
