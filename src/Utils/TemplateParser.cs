/*
 * Compiles user-written text templates into reusable renderers for Reddit posts, comments and
 * messages. ParseTemplate splits a template into lines and turns each into a step that appends to
 * a StringBuilder: plain text, a quoted literal, a field, a condition with true and false
 * branches, or a function such as Play or DateTimeFormat. Names are looked up in static,
 * case-insensitive dictionaries chosen by the context type. Parse problems are collected per line,
 * and if there are any, the renderer prints only those messages. At render time message-parent
 * lookups share a one-entry static cache and sounds share a static player cache.
 */
using Reddit.Controllers;
using reddit_for_blind.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace reddit_for_blind.Utils
{
    public class TemplateParser
    {
        /// <summary>
        /// Parses a template and returns a function that uses post templates and then return a string built using the template
        /// </summary>
        public static Func<PostTemplateContext, string> ParsePostTemplate(string templateText)
        {
           // Passes the post context type as T, which makes every lookup use the post field,
           // condition and function tables.
           return ParseTemplate<PostTemplateContext>(templateText);
        }
        /// <summary>
        /// Same as the post version, but the comment tables also expose fields and conditions of
        /// the comment's root post.
        /// </summary>
        public static Func<CommentTemplateContext, string> ParseCommentTemplate(string templateText)
        {
            return ParseTemplate<CommentTemplateContext>(templateText);
        }
        /// <summary>
        /// Same as the post version, using the message tables, including the fields that load the
        /// message's parent comment or post.
        /// </summary>
        public static Func<MessageTemplateContext, string> ParseMessageTemplate(string templateText)
        {
            return ParseTemplate<MessageTemplateContext>(templateText);
        }

        /// <summary>
        /// Does all parsing once, up front, and returns a closure that only replays the prepared
        /// steps. Parse errors therefore surface when the template is loaded, not each time it is
        /// rendered. Exceptions other than ParsingException, such as NotImplementedException for an
        /// unsupported T, are not caught and escape to the caller.
        /// </summary>
        private static Func<T, string> ParseTemplate<T>(string templateText)
        {
            // Holds one append step for each template line, kept in template order.
            var ret = new List<Action<StringBuilder, T>>();
            // Holds one step per line that failed to parse. Each step writes that line's error
            // text, so a template with errors still renders as a readable report.
            var parsingErrors = new List<Action<StringBuilder, T>>();
            // Accepts Windows, old Mac and Unix line endings alike. A trailing newline leaves a
            // final empty element, which becomes one extra line break in the output.
            var lines = Regex.Split(templateText, "\r\n|\r|\n");
            for(var l = 0; l < lines.Length; l++)
            {
                try
                {
                    var line = lines[l];
                    // A blank template line is the way to emit a line break. It still falls
                    // through to the final else, which appends the empty string and so adds
                    // nothing.
                    if (string.IsNullOrEmpty(line))
                    {
                        ret.Add((sb, p) => sb.AppendLine());
                    }
                    // Only a line that starts with a brace is an expression. Any other text is
                    // appended verbatim with no newline, so the two lines "Hello" and "World"
                    // render as "HelloWorld" unless a blank line or {NewLine} separates them.
                    if (line.StartsWith("{"))
                    {
                        ret.Add(ParseExpression<T>(line));
                    }
                    else
                    {
                        ret.Add((sb, p) => sb.Append(line));
                    }
                }
                catch (ParsingException e)
                {
                    // Copies the loop counter into a per-iteration local. A closure that captured
                    // l directly would report the counter's final value for every error.
                    var lineNum = l + 1;
                    parsingErrors.Add((sb, p) => sb.AppendLine($"Line {lineNum}: {e.Message}"));
                }
            }

            List<Action<StringBuilder, T>> toUse;
            if (parsingErrors.Any())
            {
                toUse = parsingErrors;
            }
            else
            {
                toUse = ret;
            }

            // Each call builds a fresh StringBuilder, so one compiled template can be rendered
            // many times. Exceptions thrown by field or condition steps at render time, for
            // example from a missing post, are not caught here.
            return (p) =>
             {
                 StringBuilder sb = new StringBuilder();
                 foreach (var func in toUse)
                 {
                     func.Invoke(sb, p);
                 }
                 return sb.ToString();
             };
        }

        /// <summary>
        /// Turns one braced line into a step. It tries, in this order: a whole-quoted literal; a
        /// bare field name; a condition written as name ? a : b; and a function name followed by
        /// arguments. It throws ParsingException when none of these fit.
        /// </summary>
        private static Action<StringBuilder, T> ParseExpression<T>(string line)
        {
            // The whole line must be a single expression. A closing brace earlier in the line with
            // trailing text after it fails this check.
            if (!line.EndsWith("}"))
            {
                throw new ParsingException("Lines starting with \"{\" must also finish with \"}\"");
            }
            // Rejects "{}". "{ }" passes here, but is then rejected by the word match below
            // because only spaces remain.
            if (line.Length == 2)
            {
                throw new ParsingException("There must be something between curly braces.");
            }
            // Strips the outer braces and surrounding spaces. For example, "{ PostTitle }" becomes
            // "PostTitle".
            var expression = line.Substring(1, line.Length - 2).Trim();
            // A line such as {"by "} appends the text between the quotes, which is how leading or
            // trailing spaces can be kept.
            if (TryGetStringLitteral(expression, out var litteral))
            {
                return (sb, p) => sb.Append(litteral);
            }
            else
            {
                //next retrieve  a field, condition or function
                var match = Regex.Match(expression, @"\w+\b");
                // The first run of word characters found anywhere in the expression is taken as
                // the name. It is the leading word whenever the expression starts with a letter,
                // digit or underscore.
                if (!match.Success)
                {
                    throw new ParsingException("The first non space character between curly braces should be either a field, a condition or a function.");
                }
                // The same word is reused below as a field, condition or function name, depending
                // on what follows it.
                var fieldConditionOrFunctionName = match.Value;
                // Leaves only what follows the name. For "PostIsNSFW ? \"[NSFW] \" : \"\"" the
                // remainder is the "? ... : ..." part, and for "Play ding.wav" it is "ding.wav".
                expression = expression.Remove(match.Index, match.Length).Trim();
                //if there is nothing else, then it's a field
                if (string.IsNullOrWhiteSpace(expression))
                {
                    // The dictionary lookup is case-insensitive, so "posttitle" also resolves to
                    // the PostTitle step.
                    var fieldDic = GetFieldDictionary<T>();
                    if (fieldDic.ContainsKey(fieldConditionOrFunctionName))
                    {
                        return fieldDic[fieldConditionOrFunctionName];
                    }
                    else
                    {
                        throw new ParsingException($"The field \"{fieldConditionOrFunctionName}\" is not supported.");
                    }

                }
                else if (expression[0] == '?')
                {
                    //it's an if condition
                    var conditionDiectionary = GetConditionDictionary<T>();
                    if (!conditionDiectionary.ContainsKey(fieldConditionOrFunctionName))
                    {
                        throw new ParsingException($"In a conditional expression, the first operand must be a condition: {fieldConditionOrFunctionName}");
                    }
                    // Uses the last colon as the separator, so the true branch may contain colons
                    // but the false branch may not. For example, ? "Flair: " : "" splits
                    // correctly, while ? "a" : "b:c" splits inside "b:c".
                    var doubleDotIndex = expression.LastIndexOf(':');
                    if (doubleDotIndex < 0)
                    {
                        throw new ParsingException($"A conditional expression must always include a colon and then what should happen if the condition is false.");
                    }
                    // Skips the leading '?' and takes everything up to the separator. The '?' sits
                    // at index 0 and the colon after it, so the length is never negative.
                    var ifTrueExpression = expression.Substring(1, doubleDotIndex - 1).Trim();
                    // Takes everything after the colon. An empty false branch such as ": " is
                    // trimmed to "" and then fails the branch lookup, so write "" for "nothing".
                    var ifFalseExpression = expression.Substring(doubleDotIndex + 1, expression.Length - doubleDotIndex - 1).Trim();
                    // Each branch can be a field, a quoted literal or a function call. A nested
                    // condition is not accepted here.
                    if (!TryGetFieldFunctionOrLitteral(ifTrueExpression, out Action<StringBuilder, T> ifTrueStep))
                    {
                        throw new ParsingException("The expression between the ? and : must be a string litteral, a field or a function: \"" + ifTrueExpression + "\"");
                    }
                    if (!TryGetFieldFunctionOrLitteral(ifFalseExpression, out Action<StringBuilder, T> ifFalseStep))
                    {
                        throw new ParsingException("The expression after the : must be a string litteral, a field or a function: \"" + ifFalseExpression + "\"");
                    }
                    // The predicate and both branch steps are resolved now, so rendering only
                    // evaluates the predicate and runs one of the two steps.
                    var conditionPredicate = conditionDiectionary[fieldConditionOrFunctionName];
                    // Only the chosen branch runs. Side effects such as a Play function placed in
                    // the branch that is not taken do not happen.
                    return (sb, p) =>
                    {
                        if (conditionPredicate(p))
                        {
                            ifTrueStep(sb, p);
                        }
                        else
                        {
                            ifFalseStep(sb, p);
                        }
                    };
                }
                else
                {
                    // Rebuilds "name arguments" so TryGetFunction can split it again. For example,
                    // "DateTimeFormat PostCreated FriendlyDate" passes "PostCreated FriendlyDate"
                    // as the arguments.
                    if (TryGetFunction(fieldConditionOrFunctionName + " " + expression, out Action<StringBuilder, T> ret))
                    {
                        return ret;
                    }
                    else
                    {
                        throw new ParsingException("Cannot parse the line into a string litteral, field, conditional expression or function: " + line);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the generic T to its static field table. The as-cast succeeds because T has just
        /// been checked to be exactly that context type, and any other type throws
        /// NotImplementedException.
        /// </summary>
        private static Dictionary<string, Action<StringBuilder, T>> GetFieldDictionary<T>()
        {
            if (typeof(T) == typeof(PostTemplateContext))
            {
                return PostFields as Dictionary<string, Action<StringBuilder, T>>;
            }
            else if (typeof(T) == typeof(CommentTemplateContext))
            {
                return CommentFields as Dictionary<string, Action<StringBuilder, T>>;
            }
            else if (typeof(T) == typeof(MessageTemplateContext))
            {
                return MessageFields as Dictionary<string, Action<StringBuilder, T>>;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same type dispatch as GetFieldDictionary, returning the predicate table used by
        /// conditional expressions.
        /// </summary>
        private static Dictionary<string, Predicate<T>> GetConditionDictionary<T>()
        {
            if (typeof(T) == typeof(PostTemplateContext))
            {
                return PostConditions as Dictionary<string, Predicate<T>>;
            }
            else if (typeof(T) == typeof(CommentTemplateContext))
            {
                return CommentConditions as Dictionary<string, Predicate<T>>;
            }
            else if (typeof(T) == typeof(MessageTemplateContext))
            {
                return MessageConditions as Dictionary<string, Predicate<T>>;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same type dispatch, returning the table of function factories. A factory receives the
        /// argument text and returns the step.
        /// </summary>
        private static Dictionary<string, Func<string, Action<StringBuilder, T>>> GetFunctionDictionary<T>()
        {
            if (typeof(T) == typeof(PostTemplateContext))
            {
                return PostFunctions as Dictionary<string, Func<string, Action<StringBuilder, T>>>;
            }
            else if (typeof(T) == typeof(CommentTemplateContext))
            {
                return CommentFunctions as Dictionary<string, Func<string, Action<StringBuilder, T>>>;
            }
            else if (typeof(T) == typeof(MessageTemplateContext))
            {
                return MessageFunctions as Dictionary<string, Func<string, Action<StringBuilder, T>>>;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets a action that appends a string to a stringbuilder. The field can be either a field, a string litteral in double quotes or a function.
        /// </summary>
        private static bool TryGetFieldFunctionOrLitteral<T>(string token, out Action<StringBuilder, T> step)
        {
            // The out value stays null whenever false is returned. Callers turn false into a
            // ParsingException instead of using the step.
            step = null;
            //is it a field
            var fieldDictionary = GetFieldDictionary<T>();
            // Field names are checked first. A token that is both a field and a function name
            // resolves as the field.
            if (fieldDictionary.ContainsKey(token))
            {
                step = fieldDictionary[token];
                return true;
            }
            if (TryGetStringLitteral(token, out var litteral))
            {
                step = (sb, p) => sb.Append(litteral);
                return true;
            }

            // Falls back to a function call such as Play ding.wav. Any ParsingException raised
            // while building the function step propagates to the line's error.
            return TryGetFunction(token, out step);            
        }

        /// <summary>
        /// Builds a function step at parse time. It returns false only when the token has no word
        /// or the word is not a known function. Invalid arguments surface as exceptions thrown by
        /// the factory.
        /// </summary>
        private static bool TryGetFunction<T>(string token, out Action<StringBuilder, T> step)
        {
            step = null;
            //is it a function?
            var functionMatch = Regex.Match(token, @"\w+\b");
            if (!functionMatch.Success)
            {
                return false;
            }
            var functionName = functionMatch.Value;
            var functionsDictionary = GetFunctionDictionary<T>();
            // Unknown names return false rather than throwing, so the callers can choose the error
            // message.
            if (!functionsDictionary.ContainsKey(functionName))
            {
                return false;
            }
            //the rest should be the arguments for the function
            var arguments = token.Remove(functionMatch.Index, functionMatch.Length).Trim();
            // Invokes the factory now, not at render time. DateTimeFormat validates its arguments
            // during this call, while Play only captures its argument for later.
            step = functionsDictionary[functionName](arguments);
            return true;
        }

        /// <summary>
        /// A literal is any token that both starts and ends with a double quote. There is no
        /// escaping, so an inner quote is kept as-is: "a\"b" between the outer quotes yields a"b.
        /// </summary>
        private static bool TryGetStringLitteral (string token, out string litteral)
        {
            litteral = null;
            //is it a string litteral
            string literalExpression = "^\\\".*\\\"$";
            // ".*" needs at least the two quote characters, so the token "" is a valid literal
            // that appends nothing.
            var match = Regex.Match(token, literalExpression);
            if (match.Success)
            {
                // Drops only the first and last characters, keeping inner spaces exactly.
                litteral = match.Value.Substring(1, match.Value.Length - 2);
            }
            return match.Success;
        }

        /// <summary>
        /// Post field steps, keyed case-insensitively. Awards use null-conditional access and fall
        /// back to 0, and flair, type and category fall back to "". Title, author and similar
        /// values are appended directly, and a null string appends nothing.
        /// </summary>
        private static Dictionary<string, Action<StringBuilder, PostTemplateContext>> PostFields = new Dictionary<string, Action<StringBuilder, PostTemplateContext>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "NewLine", (sb, p) => sb.AppendLine() },
            { "PostTitle", (sb, p) => sb.Append(p.Post.Title) },
            { "PostBody", (sb, p) => sb.Append(GetPostBody(p.Post)) },
            { "PostAuthor", (sb, p) => sb.Append(p.Post.Author) },
            { "PostAuthorFlairText", (sb, p) => sb.Append(p.Post.Listing.AuthorFlairText) },
            { "PostCreated", (sb, p) => sb.Append(DefaultDateTimeFormat(p.Post.Created)) },
            { "PostEdited", (sb, p) => sb.Append(DefaultDateTimeFormat(p.Post.Edited)) },
            { "PostUpVoteRatio", (sb, p) => sb.Append(p.Post.UpvoteRatio) },
            { "PostNumUpVotes", (sb, p) => sb.Append(p.Post.UpVotes) },
            { "PostNumDownVotes", (sb, p) => sb.Append(p.Post.DownVotes) },
            { "PostSubreddit", (sb, p) => sb.Append(p.Post.Subreddit) },
            { "PostAwardsCount", (sb,p) => sb.Append(p.Post?.Awards?.Count ?? 0) },
            { "PostAwardsNumSilver", (sb, p) => sb.Append(p.Post?.Awards?.Silver ?? 0) },
            { "PostAwardsNumGold", (sb, p) => sb.Append(p.Post?.Awards?.Gold ?? 0) },
            { "PostAwardsNumPlatinum", (sb, p) => sb.Append(p.Post?.Awards?.Platinum ?? 0) },
            { "PostScore", (sb, p) => sb.Append(p.Post.Score) },
            { "PostLinkFlairType", (sb, p) => sb.Append(p.Post.Listing.LinkFlairType ?? "") },
            { "PostLinkFlairText", (sb, p) => sb.Append(p.Post.Listing.LinkFlairText ?? "") },
            { "PostViewCount", (sb, p) => sb.Append(p.Post.Listing.ViewCount.GetValueOrDefault()) },
            { "PostNumCrossPosts", (sb, p) => sb.Append(p.Post.Listing.NumCrossposts) },
            { "PostNumComments", (sb, p) => sb.Append(p.Post.Listing.NumComments) },
            { "PostCategory", (sb, p) => sb.Append(p.Post.Listing.Category ?? "") }
        };

        /// <summary>
        /// Play ignores the post and plays its sound every time the step is rendered.
        /// DateTimeFormat parses its field and format once, when the template is parsed.
        /// </summary>
        private static Dictionary<string, Func<string, Action<StringBuilder, PostTemplateContext>>> PostFunctions = new Dictionary<string, Func<string, Action<StringBuilder, PostTemplateContext>>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "Play", (args) => (sb, p) => PlaySound(args, sb) },
            { "DateTimeFormat", (args) => ParsePostDateTimeFormat(args)}
        };

        /// <summary>
        /// The comment versions of the two functions. Only the date fields that DateTimeFormat
        /// accepts differ from the post version.
        /// </summary>
        private static Dictionary<string, Func<string, Action<StringBuilder, CommentTemplateContext>>> CommentFunctions = new Dictionary<string, Func<string, Action<StringBuilder, CommentTemplateContext>>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "Play", (args) => (sb, p) => PlaySound(args, sb) },
            { "DateTimeFormat", (args) => ParseCommentDateTimeFormat(args)}
        };

        /// <summary>
        /// The message versions of the two functions. DateTimeFormat accepts only MessageCreated
        /// here.
        /// </summary>
        private static Dictionary<string, Func<string, Action<StringBuilder, MessageTemplateContext>>> MessageFunctions = new Dictionary<string, Func<string, Action<StringBuilder, MessageTemplateContext>>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "Play", (args) => (sb, p) => PlaySound(args, sb) },
            { "DateTimeFormat", (args) => ParseMessageDateTimeFormat(args)}
        };

        /// <summary>
        /// Post predicates for conditional expressions. PostIsEdited treats a year of 1900 or
        /// earlier as unedited, so DateTime.MinValue reads as false. PostIsMine compares author
        /// names with the default case-sensitive string equality.
        /// </summary>
        private static Dictionary<string, Predicate<PostTemplateContext>> PostConditions = new Dictionary<string, Predicate<PostTemplateContext>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "PostIsSelfPost", (p) => p.Post is SelfPost },
            { "PostIsLinkPost", (p) => p.Post is LinkPost },
            { "PostHasComments", (p) => p.Post.Listing.NumComments > 0 },
            { "PostIsSpam", (p) => p.Post.Spam },
            { "PostIsNSFW", (p) => p.Post.NSFW },
            { "PostIsUpVoted", (p) => p.Post.IsUpvoted },
            { "PostIsDownVoted", (p) => p.Post.IsDownvoted },
            { "PostIsEdited", (p) => p.Post.Edited.Year > 1900 },
            { "PostHasAwards", (p) => (p.Post?.Awards?.Count ?? 0) > 0 },
            { "PostHasSilverAwards", (p) => (p.Post?.Awards?.Silver ?? 0) > 0 },
            { "PostHasGoldAwards", (p) => (p.Post?.Awards?.Gold ?? 0) > 0 },
            { "PostHasPlatinumAwards", (p) => (p.Post?.Awards?.Platinum ?? 0) > 0 },
            { "PostHasViews", (p) => (p.Post?.Listing.ViewCount ?? 0) > 0 },
            { "PostIsMine", (p) => p.Post.Author.Equals(p.Client.Account.Me.Name) },
            { "PostHasLinkFlair", (p) => !string.IsNullOrWhiteSpace(p.Post.Listing.LinkFlairText) },
            { "PostHasAuthorFlair", (p) => !string.IsNullOrWhiteSpace(p.Post.Listing.AuthorFlairText) },
            { "PostHasCategory", (p) => !string.IsNullOrWhiteSpace(p.Post.Listing.Category) },
        };

        /// <summary>
        /// Comment fields, plus fields of the comment's root post, which mirror the post table with
        /// a RootPost prefix. Dates go through DefaultDateTimeFormat, giving relative text such as
        /// "3 hours ago".
        /// </summary>
        private static Dictionary<string, Action<StringBuilder, CommentTemplateContext>> CommentFields = new Dictionary<string, Action<StringBuilder, CommentTemplateContext>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "NewLine", (sb, p) => sb.AppendLine() },
            { "CommentBody", (sb, p) => sb.Append(p.Comment.Body) },
            { "CommentAuthor", (sb, p) => sb.Append(p.Comment.Author) },
            { "CommentAuthorFlairText", (sb, p) => sb.Append(p.Comment.Listing.AuthorFlairText) },
            { "CommentCreated", (sb, p) => sb.Append(DefaultDateTimeFormat(p.Comment.Created)) },
            { "CommentEdited", (sb, p) => sb.Append(DefaultDateTimeFormat(p.Comment.Edited)) },
            { "CommentNumUpVotes", (sb, p) => sb.Append(p.Comment.UpVotes) },
            { "CommentNumDownVotes", (sb, p) => sb.Append(p.Comment.DownVotes) },
            { "CommentSubreddit", (sb, p) => sb.Append(p.Comment.Subreddit) },
            { "CommentAwardsCount", (sb, p) => sb.Append(p.Comment?.Awards?.Count ?? 0) },
            { "CommentAwardsNumSilver", (sb, p) => sb.Append(p.Comment?.Awards?.Silver ?? 0) },
            { "CommentAwardsNumGold", (sb, p) => sb.Append(p.Comment?.Awards?.Gold ?? 0) },
            { "CommentAwardsNumPlatinum", (sb, p) => sb.Append(p.Comment?.Awards?.Platinum ?? 0) },
            { "CommentScore", (sb, p) => sb.Append(p.Comment.Score) },
            { "CommentNumReplies", (sb, p) => sb.Append(p.Comment.NumReplies.GetValueOrDefault()) },
            { "RootPostTitle", (sb, p) => sb.Append(p.Comment.Root.Title) },
            { "RootPostBody", (sb, p) => sb.Append(GetPostBody(p.Comment.Root)) },
            { "RootPostAuthor", (sb, p) => sb.Append(p.Comment.Root.Author) },
            { "RootPostCreated", (sb, p) => sb.Append(DefaultDateTimeFormat(p.Comment.Root.Created)) },
            { "RootPostEdited", (sb, p) => sb.Append(DefaultDateTimeFormat(p.Comment.Root.Edited)) },
            { "RootPostUpVoteRatio", (sb, p) => sb.Append(p.Comment.Root.UpvoteRatio) },
            { "RootPostNumUpVotes", (sb, p) => sb.Append(p.Comment.Root.UpVotes) },
            { "RootPostNumDownVotes", (sb, p) => sb.Append(p.Comment.Root.DownVotes) },
            { "RootPostSubreddit", (sb, p) => sb.Append(p.Comment.Root.Subreddit) },
            { "RootPostAwardsCount", (sb,p) => sb.Append(p.Comment.Root?.Awards?.Count ?? 0) },
            { "RootPostAwardsNumSilver", (sb,p) => sb.Append(p.Comment.Root?.Awards?.Silver ?? 0) },
            { "RootPostAwardsNumGold", (sb, p) => sb.Append(p.Comment.Root?.Awards?.Gold ?? 0) },
            { "RootPostAwardsNumPlatinum", (sb, p) => sb.Append(p.Comment.Root?.Awards?.Platinum ?? 0) },
            { "RootPostScore", (sb, p) => sb.Append(p.Comment.Root.Score) },
            { "RootPostLinkFlairType", (sb, p) => sb.Append(p.Comment.Root.Listing.LinkFlairType ?? "" ) },
            { "RootPostLinkFlairText", (sb, p) => sb.Append(p.Comment.Root.Listing.LinkFlairText ?? "" ) },
            { "RootPostAuthorFlairText", (sb, p) => sb.Append(p.Comment.Root.Listing.AuthorFlairText ?? "" ) },
            { "RootPostViewCount", (sb, p) => sb.Append(p.Comment.Root.Listing.ViewCount.GetValueOrDefault()) },
            { "RootPostNumCrossPosts", (sb, p) => sb.Append(p.Comment.Root.Listing.NumCrossposts) },
            { "RootPostNumComments", (sb, p) => sb.Append(p.Comment.Root.Listing.NumComments) },
            { "RootPostCategory", (sb, p) => sb.Append(p.Comment.Root.Listing.Category ?? "") }
        };


        /// <summary>
        /// Comment and root-post predicates. CommentHasComments is true when either loaded replies
        /// or "more" placeholders exist, and missing listing data counts as false instead of
        /// throwing.
        /// </summary>
        private static Dictionary<string, Predicate<CommentTemplateContext>> CommentConditions = new Dictionary<string, Predicate<CommentTemplateContext>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "CommentHasComments", (c) => c.Comment?.Listing?.Replies?.Comments?.Any() == true || c.Comment?.Listing?.Replies?.MoreData?.Any() == true },
            { "CommentIsSpam", (p) => p.Comment.Spam },
            { "CommentIsUpVoted", (p) => p.Comment.IsUpvoted },
            { "CommentIsDownVoted", (p) => p.Comment.IsDownvoted },
            { "CommentIsEdited", (p) => p.Comment.Edited.Year > 1900 },
            { "CommentHasAwards", (p) => (p.Comment?.Awards?.Count ?? 0) > 0 },
            { "CommentHasSilverAwards", (p) => (p.Comment?.Awards?.Silver ?? 0) > 0 },
            { "CommentHasGoldAwards", (p) => (p.Comment?.Awards?.Gold ?? 0) > 0 },
            { "CommentHasPlatinumAwards", (p) => (p.Comment?.Awards?.Platinum ?? 0) > 0 },
            { "CommentIsMine", (p) => p.Comment.Author.Equals(p.Client.Account.Me.Name) },
            { "CommentHasAuthorFlair", (p) => !string.IsNullOrWhiteSpace(p.Comment.Listing.AuthorFlairText) },
            //root stuff
            { "RootPostIsSelfPost", (p) => p.Comment.Root is SelfPost },
            { "RootPostIsLinkPost", (p) => p.Comment.Root is LinkPost },
            { "RootPostHasComments", (p) => p.Comment.Root.Listing.NumComments > 0 },
            { "RootPostIsSpam", (p) => p.Comment.Root.Spam },
            { "RootPostIsNSFW", (p) => p.Comment.Root.NSFW },
            { "RootPostIsUpVoted", (p) => p.Comment.Root.IsUpvoted },
            { "RootPostIsDownVoted", (p) => p.Comment.Root.IsDownvoted },
            { "RootPostIsEdited", (p) => p.Comment.Root.Edited.Year > 1900 },
            { "RootPostHasAwards", (p) => (p.Comment.Root?.Awards?.Count ?? 0) > 0 },
            { "RootPostHasSilverAwards", (p) => (p.Comment.Root?.Awards?.Silver ?? 0) > 0 },
            { "RootPostHasGoldAwards", (p) => (p.Comment.Root?.Awards?.Gold ?? 0) > 0 },
            { "RootPostHasPlatinumAwards", (p) => (p.Comment.Root?.Awards?.Platinum ?? 0) > 0 },
            { "RootPostHasViews", (p) => (p.Comment.Root?.Listing.ViewCount ?? 0) > 0 },
            { "RootPostIsMine", (p) => p.Comment.Root.Author.Equals(p.Client.Account.Me.Name) },
            { "RootPostHasLinkFlair", (p) => !string.IsNullOrWhiteSpace(p.Comment.Root.Listing.LinkFlairText) },
            { "RootPostHasAuthorFlair", (p) => !string.IsNullOrWhiteSpace(p.Comment.Root.Listing.AuthorFlairText) },
            { "RootPostHasCategory", (p) => !string.IsNullOrWhiteSpace(p.Comment.Root.Listing.Category) }
        };

        /// <summary>
        /// Message fields. The MessageParent fields fetch the parent through GetMessageParent, and
        /// each falls back to "" when the parent is missing or of the other kind.
        /// MessageParentAuthor uses GetAuthor with messages ignored.
        /// </summary>
        private static Dictionary<string, Action<StringBuilder, MessageTemplateContext>> MessageFields = new Dictionary<string, Action<StringBuilder, MessageTemplateContext>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "NewLine", (sb, p) => sb.AppendLine() },
            { "MessageSubject", (sb, m) => sb.Append(m.Message.Subject) },
            { "MessageBody", (sb, m) => sb.Append(m.Message.Body) },
            { "MessageAuthor", (sb, m) => sb.Append(m.Message.Author) },
            {"MessageCreated", (sb, m) => sb.Append(DefaultDateTimeFormat(m.Message.CreatedUTC)) },
            { "MessageSubreddit", (sb, m) => sb.Append(m.Message.Subreddit) },
            { "MessageScore", (sb, m) => sb.Append(m.Message.Score) },
            { "MessageDest", (sb, m) => sb.Append(m.Message.Dest) },
            { "MessageNumComments", (sb, m) => sb.Append(m.Message.NumComments.GetValueOrDefault()) },
            { "MessageParentAuthor", (sb, m) => sb.Append(GetAuthor(GetMessageParent(m), true)) },
            { "MessageParentCommentBody", (sb, m) => sb.Append((GetMessageParent(m) as Comment)?.Body ?? "") },
            { "MessageParentPostBody", (sb, m) => sb.Append(GetPostBody(GetMessageParent(m) as Post)) },
            { "MessageParentPostTitle", (sb, m) => sb.Append((GetMessageParent(m) as Post)?.Title ?? "") },
        };

        /// <summary>
        /// A one-entry cache holding the parent id and the loaded object. It is shared by every
        /// message render, so fields and conditions on the same message load the parent once. The
        /// initial empty id never matches, because only non-empty ids reach the comparison.
        /// </summary>
        private static (string, object) CachedMessageParent = ("", null);

        /// <summary>
        /// Message predicates. Name comparisons here ignore case. Parent kinds are read from the id
        /// prefix: t1_ is a comment, t3_ a post and t4_ a private message. The LinkPost and
        /// SelfPost checks load the parent object.
        /// </summary>
        private static Dictionary<string, Predicate<MessageTemplateContext>> MessageConditions = new Dictionary<string, Predicate<MessageTemplateContext>>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "MessageHasComments", (m) => (m.Message?.NumComments ?? 0) > 0 },
            { "MessageIsComment", (m) => m.Message.WasComment },
            { "MessageIsFromMe", (m) => m.Message.Author.Equals(m.Client.Account.Me.Name, StringComparison.OrdinalIgnoreCase) },
            { "MessageIsPrivateMessage", (m) => !m.Message.WasComment  },
            { "MessageIsPrivateMessageSentToMe", (m) => !m.Message.WasComment && m.Message.Dest.Equals(m.Client.Account.Me.Name, StringComparison.OrdinalIgnoreCase) },
            { "MessageIsPrivateMessageFromMe", (m) => !m.Message.WasComment && m.Message.Author.Equals(m.Client.Account.Me.Name, StringComparison.OrdinalIgnoreCase) },
            { "MessageIsNew", (m) => m.Message.New },
            { "MessageIsSentToMe", (m) => m.Message.Dest.Equals(m.Client.Account.Me.Name, StringComparison.OrdinalIgnoreCase) },
            { "MessageParentAuthorIsMe", (m) => GetAuthor(GetMessageParent(m), true)?.Equals(m.Client.Account.Me.Name, StringComparison.OrdinalIgnoreCase) ?? false },
            { "MessageParentAuthorIsSomeoneElse", (m) => !string.IsNullOrEmpty(GetAuthor(GetMessageParent(m), true)) && !GetAuthor(GetMessageParent(m), true).Equals(m.Client.Account.Me.Name, StringComparison.OrdinalIgnoreCase) },
            { "MessageParentIsComment", (m) => !string.IsNullOrEmpty(m.Message.ParentId) && m.Message.ParentId.StartsWith("t1_", StringComparison.OrdinalIgnoreCase) },
            { "MessageParentIsPost", (m) => !string.IsNullOrEmpty(m.Message.ParentId) && m.Message.ParentId.StartsWith("t3_", StringComparison.OrdinalIgnoreCase) },
            { "MessageParentIsPrivateMessage", (m) => !string.IsNullOrEmpty(m.Message.ParentId) && m.Message.ParentId.StartsWith("t4_", StringComparison.OrdinalIgnoreCase) },
            { "MessageParentIsLinkPost", (m) => !string.IsNullOrEmpty(m.Message.ParentId) && GetMessageParent(m) is LinkPost },
            { "MessageParentIsSelfPost", (m) => !string.IsNullOrEmpty(m.Message.ParentId) && GetMessageParent(m) is SelfPost },
        };
        /// <summary>
        /// Caches one SoundPlayer per exact argument string, with case-sensitive keys. Failed
        /// lookups are not stored, so they are retried on every render.
        /// </summary>
        private static Dictionary<string, SoundPlayer> LoadedSounds = new Dictionary<string, SoundPlayer>();

        /// <summary>
        /// Builds a DateTimeFormat step for posts. The arguments are a date field name, whitespace,
        /// then a format. The field is resolved to a getter and the format is test-run now, so bad
        /// input becomes a parse error rather than a render failure.
        /// </summary>
        private static Action<StringBuilder, PostTemplateContext> ParsePostDateTimeFormat(string args)
        {
            Func<PostTemplateContext, DateTime> getDate;
            string datetimeFormatExpression = @"^(\w+)\s+(.+)$";
            // For "PostCreated hh:mm tt", group 1 is "PostCreated" and group 2 is "hh:mm tt". A
            // single word with no format fails the match.
            var datetimeFormatMatch = Regex.Match(args.Trim(), datetimeFormatExpression);
            if (!datetimeFormatMatch.Success)
            {
                throw new ParsingException("To use the DateTimeFormat function, first specify the date field to use (post / comment edited or created date), then a space and then the date time format to use. To see what formats are allowed, refer to the template reference text file.");
            }
            var dateFieldName = datetimeFormatMatch.Groups[1].Value.Trim();
            var format = datetimeFormatMatch.Groups[2].Value.Trim();
            // Only the post creation and edit dates are allowed, matched case-insensitively.
            if (dateFieldName.Equals("PostCreated", StringComparison.InvariantCultureIgnoreCase))
            {
                // Converts to local time before formatting. Friendly formats compare the result
                // against the local DateTime.Now.
                getDate = (p) => p.Post.Created.ToLocalTime();
            }
            else if (dateFieldName.Equals("PostEdited", StringComparison.InvariantCultureIgnoreCase))
            {
                getDate = (p) => p.Post.Edited.ToLocalTime();
            }
            else
            {
                throw new ParsingException($"The field \"{ dateFieldName }\" used in the function DateTimeFormat must be a date time field such as PostCreated or PostEdited.");
            }
            //now test whether the format works now, because function setup is done at parsing time, not runtime
            StringBuilder tester = new StringBuilder();
            try
            {
                // Formats the current time once with the given format. An invalid custom format
                // string throws here, and that is turned into a ParsingException.
                DateTimeFormat(tester, DateTime.Now, format);
            }
            catch (Exception)
            {
                throw new ParsingException("The format used in the DateTimeFormat function doesn't work. Follow instructions in the template reference file. Format specified: " + format);
            }
            // The captured getter and format are reused on every render of this step.
            return (StringBuilder sb, PostTemplateContext p) => { DateTimeFormat(sb, getDate(p), format); };
        }

        /// <summary>
        /// The comment version of the post DateTimeFormat builder. It also accepts the root post's
        /// created and edited dates.
        /// </summary>
        private static Action<StringBuilder, CommentTemplateContext> ParseCommentDateTimeFormat(string args)
        {
            Func<CommentTemplateContext, DateTime> getDate;
            string datetimeFormatExpression = @"^(\w+)\s+(.+)$";
            var datetimeFormatMatch = Regex.Match(args.Trim(), datetimeFormatExpression);
            if (!datetimeFormatMatch.Success)
            {
                throw new ParsingException("To use the DateTimeFormat function, first specify the date field to use (post / comment edited or created date), then a space and then the date time format to use. To see what formats are allowed, refer to the template reference text file.");
            }
            var dateFieldName = datetimeFormatMatch.Groups[1].Value.Trim();
            var format = datetimeFormatMatch.Groups[2].Value.Trim();
            if (dateFieldName.Equals("CommentCreated", StringComparison.InvariantCultureIgnoreCase))
            {
                getDate = (p) => p.Comment.Created.ToLocalTime();
            }
            else if (dateFieldName.Equals("CommentEdited", StringComparison.InvariantCultureIgnoreCase))
            {
                getDate = (p) => p.Comment.Edited.ToLocalTime();
            }
            else if (dateFieldName.Equals("RootPostCreated", StringComparison.InvariantCultureIgnoreCase))
            {
                getDate = (p) => p.Comment.Root.Created.ToLocalTime();
            }
            else if (dateFieldName.Equals("RootPostEdited", StringComparison.InvariantCultureIgnoreCase))
            {
                getDate = (p) => p.Comment.Root.Edited.ToLocalTime();
            }
            else
            {
                throw new ParsingException($"The field \"{ dateFieldName }\" used in the function DateTimeFormat must be a date time field such as CommentCreated, CommentEdited, RootPostCreated or RootPostEdited.");
            }
            //now test whether the format works now, because function setup is done at parsing time, not runtime
            StringBuilder tester = new StringBuilder();
            try
            {
                DateTimeFormat(tester, DateTime.Now, format);
            }
            catch (Exception)
            {
                throw new ParsingException("The format used in the DateTimeFormat function doesn't work. Follow instructions in the template reference file. Format specified: " + format);
            }
            return (StringBuilder sb, CommentTemplateContext p) => { DateTimeFormat(sb, getDate(p), format); };
        }

        /// <summary>
        /// The message version. Only MessageCreated is accepted, and that value is converted to
        /// local time like the others.
        /// </summary>
        private static Action<StringBuilder, MessageTemplateContext> ParseMessageDateTimeFormat(string args)
        {
            Func<MessageTemplateContext, DateTime> getDate;
            string datetimeFormatExpression = @"^(\w+)\s+(.+)$";
            var datetimeFormatMatch = Regex.Match(args.Trim(), datetimeFormatExpression);
            if (!datetimeFormatMatch.Success)
            {
                throw new ParsingException("To use the DateTimeFormat function, first specify the date field to use (post / comment edited or created date), then a space and then the date time format to use. To see what formats are allowed, refer to the template reference text file.");
            }
            var dateFieldName = datetimeFormatMatch.Groups[1].Value.Trim();
            var format = datetimeFormatMatch.Groups[2].Value.Trim();
            if (dateFieldName.Equals("MessageCreated", StringComparison.InvariantCultureIgnoreCase))
            {
                getDate = (m) => m.Message.CreatedUTC.ToLocalTime();
            }
            else
            {
                throw new ParsingException($"The field \"{ dateFieldName }\" used in the function DateTimeFormat must be a date time field such as CommentCreated, CommentEdited, RootPostCreated or RootPostEdited.");
            }
            //now test whether the format works now, because function setup is done at parsing time, not runtime
            StringBuilder tester = new StringBuilder();
            try
            {
                DateTimeFormat(tester, DateTime.Now, format);
            }
            catch (Exception)
            {
                throw new ParsingException("The format used in the DateTimeFormat function doesn't work. Follow instructions in the template reference file. Format specified: " + format);
            }
            return (StringBuilder sb, MessageTemplateContext m) => { DateTimeFormat(sb, getDate(m), format); };
        }

        //date time formatting

        

        private static string DefaultDateTimeFormat(DateTime dt)
        {
            // The default rendering for the date fields: relative "ago" text computed from the
            // local time.
            var sb = new StringBuilder();
            DateTimeFormatFriendlyAgo(sb, dt.ToLocalTime());
            return sb.ToString();
        }

        /// <summary>
        /// "FriendlyAgo" and "FriendlyDate" are keywords matched case-insensitively. Any other text
        /// is a .NET date format string, applied with en-US culture so month names and AM/PM are
        /// always English.
        /// </summary>
        private static void DateTimeFormat(StringBuilder sb, DateTime dt, string format)
        {
            if (format.Equals("FriendlyAgo", StringComparison.InvariantCultureIgnoreCase))
            {
                DateTimeFormatFriendlyAgo(sb, dt);
            }
            else if (format.Equals("FriendlyDate", StringComparison.InvariantCultureIgnoreCase))
            {
                DateTimeFormatFriendlyDate(sb, dt);
            }
            else
            {
                sb.Append(dt.ToString(format, CultureInfo.CreateSpecificCulture("en-US")));
            }
        }

        /// <summary>
        /// Produces "today at 03:05 PM", "yesterday at ...", or "on" plus the full month name, day
        /// and year. Only calendar dates are compared, not the elapsed hours.
        /// </summary>
        private static void DateTimeFormatFriendlyDate(StringBuilder sb, DateTime dt)
        {
            var now = DateTime.Now;
            if (now.Date == dt.Date)
            {
                sb.Append("today at ");
                DateTimeFormat(sb, dt, "hh:mm tt");
                return;
            }
            // Differences between dates are whole days, so the test below 1.1 matches exactly one
            // day back. A time one minute before midnight yesterday still counts as yesterday.
            if (dt.Date < now.Date && (now.Date - dt.Date).TotalDays < 1.1)
            {
                sb.Append("yesterday at ");
                DateTimeFormat(sb, dt, "hh:mm tt");
                return;
            }
            sb.Append("on ");
            // Used for dates two or more days back, and also for future dates other than today.
            DateTimeFormat(sb, dt, "MMMM d, yyyy");
        }

        /// <summary>
        /// Buckets the elapsed time into coarse relative text. Months are taken as 30 days and
        /// years as 365.25 days, and each count is truncated rather than rounded.
        /// </summary>
        private static void DateTimeFormatFriendlyAgo(StringBuilder sb, DateTime dt)
        {
            // A time in the future gives a negative span, which falls into the first branch and
            // reads "just now".
            var ago = DateTime.Now - dt;
            // For example, 90 minutes fails the minute checks, has TotalHours of 1.5, and so
            // prints "1 hour ago".
            if (ago.TotalSeconds < 60)
            {
                sb.Append("just now");
            }
            else if (ago.TotalMinutes < 2)
            {
                sb.Append("1 minute ago");
            }
            else if (ago.TotalMinutes < 60)
            {
                var mins = (int)ago.TotalMinutes;
                sb.Append($"{ mins } minutes ago");
            }
            else if (ago.TotalHours < 2)
            {
                sb.Append("1 hour ago");
            }
            else if (ago.TotalHours < 24)
            {
                var hours = (int)ago.TotalHours;
                sb.Append($"{ hours } hours ago");
            }
            else if (ago.TotalDays < 2)
            {
                sb.Append("1 day ago");
            }
            else if (ago.TotalDays < 7)
            {
                var days = (int)ago.TotalDays;
                sb.Append($"{ days } days ago");
            }
            else if (ago.TotalDays < 14)
            {
                sb.Append("1 week ago");
            }
            else if (ago.TotalDays < 30)
            {
                // For example, 20 days gives 20 / 7 = 2.86, truncated to "2 weeks ago".
                var weeks = (int)(ago.TotalDays / 7);
                sb.Append($"{ weeks } weeks ago");
            }
            else if (ago.TotalDays < 60)
            {
                sb.Append("1 month ago");
            }
            else if (ago.TotalDays < 365)
            {
                // For example, 200 days gives 200 / 30 = 6.67, truncated to "6 months ago". Spans
                // from 60 to 364 days yield 2 to 12 months.
                var months = (int)(ago.TotalDays / 30);
                sb.Append($"{ months } months ago");
            }
            else if (ago.TotalDays < 365 * 2)
            {
                sb.Append("1 year ago");
            }
            else
            {
                // For example, 800 days gives 800 / 365.25 = 2.19, printed as "2 years ago".
                var years = (int)(ago.TotalDays / 365.25);
                sb.Append($"{ years } years ago");
            }
        }

        //a few small accessor helper methods

        private static string GetPostBody(Post post)
        {
            // Returns the URL for link posts and the self text for text posts, checking the
            // concrete post type first. For a null post it returns "", so the message-parent
            // fields can pass a failed cast directly.
            if (post == null)
            {
                return "";
            }
            if (post is LinkPost lp)
            {
                return lp.URL;
            }
            if (post is SelfPost sp)
            {
                return sp.SelfText;
            }
            // For other post types it decides using the listing's IsSelf flag, and returns "" when
            // there is no listing.
            if (post.Listing == null)
            {
                return "";
            }
            if (!post.Listing.IsSelf)
            {
                return post.Listing.URL;
            }
            return post.Listing.SelfText;
        }

        /// <summary>
        /// Plays a sound named by the template argument, resolved inside the app's sounds folder.
        /// Problems are written into the output text instead of thrown, so a bad Play line does not
        /// stop the rest of the template from rendering.
        /// </summary>
        private static void PlaySound(string args, StringBuilder sb)
        {
            if (!LoadedSounds.ContainsKey(args))
            {
                var soundsPath = System.IO.Path.GetFullPath(RedditAppConstants.SoundsBasePath);
                // GetFullPath resolves ".." segments, so "..\\x.wav" ends up outside the sounds
                // folder and fails the prefix check below.
                var requestedFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(soundsPath, args));
                // Only files whose full path starts with the sounds folder path may be loaded.
                if (!requestedFile.StartsWith(soundsPath))
                {
                    // Clears everything rendered so far in this call so the error stands out.
                    // Steps after this one still append their text.
                    sb.Clear();
                    sb.AppendLine("Error: Trying to play or access a file outside of the Sounds folder is not allowed for security reasons. To use the play function, simply type the name of the sound file and place a sound file with that name under UserConfig/Sounds. Usage example is Play MySound.wav");
                    return;
                }
                if (!System.IO.File.Exists(requestedFile))
                {
                    sb.Clear();
                    sb.AppendLine($"Error: the sound \"{args}\" could not be found. Remember that this sound must be placed in the sounds folder under UserConfig. When using the Play function in the template, simply provide the path to the sound file under that folder. For example, if the sound is named MySound.wav, make sure that file is under the sounds folder and in the template use the Play function with argument MySound.wav\r\nThe app tried to look for the sound at {requestedFile}");
                    return;
                }
                // Created once per argument and cached, so later renders reuse the same player.
                var player = new SoundPlayer(requestedFile);
                LoadedSounds.Add(args, player);

            }
            try
            {
                // Stopping first restarts a sound that is already playing. Play returns without
                // waiting for the sound to finish.
                LoadedSounds[args].Stop();
                LoadedSounds[args].Play();
            }
            catch (System.IO.FileNotFoundException)
            {
                sb.Append("Error, the sound " + args + " no longer exists");
            }
        }

        /// <summary>
        /// Returns the author of a loaded post or comment, "" for null, and "" for a message when
        /// ignoreMessage is true. Any other object type throws InvalidOperationException.
        /// </summary>
        private static string GetAuthor(object o, bool ignoreMessage)
        {
            if (o == null)
            {
                return "";
            }
            if (o is Post post)
            {
                return post.Author;
            }
            if (o is Reddit.Things.Message m)
            {
                // Every caller in this class passes true, so a message parent always yields ""
                // here.
                if (ignoreMessage)
                {
                    return "";
                }
                else
                {
                    return m.Author;
                }
            }
            if (o is Comment c)
            {
                return c.Author;
            }
            throw new InvalidOperationException("Cannot get author");
        }

        /// <summary>
        /// Loads the parent comment (t1_) or post (t3_) of a message. It returns null for no parent
        /// id or any other prefix, such as t4_ private messages.
        /// </summary>
        private static object GetMessageParent(MessageTemplateContext m)
        {
            string parentId = m?.Message?.ParentId;
            if (string.IsNullOrEmpty(parentId))
            {
                return null;
            }
            // Returning early here keeps private-message parents from reaching the client calls
            // and from replacing the cached entry.
            if (!(parentId.StartsWith("t1_", StringComparison.OrdinalIgnoreCase) || parentId.StartsWith("t3_", StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            // Id comparison ignores case. Consecutive lookups for the same message, such as a
            // field plus a condition, reuse the object loaded first.
            if (CachedMessageParent.Item1.Equals(parentId, StringComparison.OrdinalIgnoreCase))
            {
                return CachedMessageParent.Item2;
            }
            object ret = null;
            if (parentId.StartsWith("t1_", StringComparison.OrdinalIgnoreCase))
            {
                // Loads the parent through the client's About call. The result is cached only
                // after that call returns.
                ret = m.Client.Comment(parentId).About();
            }
            else
            {
                ret = m.Client.Post(parentId).About();
            }
            // Overwrites the single cache entry. Alternating between two messages with different
            // parents reloads each parent every time.
            CachedMessageParent = (parentId, ret);
            return ret;
        }

        /// <summary>
        /// The only exception type that ParseTemplate catches and turns into a per-line error
        /// message. Being private, it never escapes this class through that path.
        /// </summary>
        private class ParsingException : Exception
        {
            public ParsingException()
            {
            }

            public ParsingException(string message) : base(message)
            {
            }

            public ParsingException(string message, Exception innerException) : base(message, innerException)
            {
            }

            protected ParsingException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }
    }
}
