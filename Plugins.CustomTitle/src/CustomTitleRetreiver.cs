using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

[DocumentRetreiver(DocumentCacheOption = default, CallOrder = 11)]
public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
{
	private readonly string commonRulesDir;
	private readonly string localRulesDir;

	private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;

	private readonly RecentFileCache recentFileCache;

	private CustomTitleFileWatcher? rulesFileWatcher;

	private string? localRulesFilePath;
	private string? commonRulesFilePath;

	private readonly object sync = new();
	private Rule[]? rules;

	public CustomTitleRetreiver(
		string commonRulesDir,
		string localRulesDir,
		JumpListRecentFileRetriever jumpListRecentFileRetriever
	)
	{
		this.commonRulesDir = commonRulesDir;
		this.localRulesDir = localRulesDir;
		this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
		recentFileCache = new RecentFileCache();
	}

	public string GetCommonRulesFilePath()
	{
		return Path.Combine(commonRulesDir, ResourceLookup.GetString(11582));
	}

	public string GetLocalRulesFilePath()
	{
		return Path.Combine(localRulesDir, ResourceLookup.GetString(11269));
	}

	private string LocalRulesFilePath
	{
		get
		{
			if (localRulesFilePath == null)
			{
				localRulesFilePath = GetLocalRulesFilePath();
				EnsureRulesFileWatcherStarted();
			}
			return localRulesFilePath;
		}
	}

	private string CommonRulesFilePath => commonRulesFilePath ??= GetCommonRulesFilePath();

	private Rule[] Rules =>
		rules ??= CustomTitleRetreiver.GetRules(LocalRulesFilePath).Union(CustomTitleRetreiver.GetRules(CommonRulesFilePath)).ToArray();


	public DocumentInfo? GetDocument(ApplicationInfo application)
	{
		lock (sync)
		{
			if (Rules == null)
				return null;

			DocumentInfo? documentInfo;
			if ((documentInfo = recentFileCache.GetOrClearFromCache(application)) != null)
				return documentInfo;

			foreach (
				var rule in Rules.Where(x =>
					string.Equals(application.ProcessName, x.ProcessName, StringComparison.Ordinal)
				)
			)
			{
				string? documentGroup = "";

				if (rule.GroupReplacement != null)
				{
					if (!TryApplyRegex(application.WindowTitle, rule.GroupPattern, rule.GroupReplacement, out documentGroup))
						continue;
				}
				else
				{
					var match = System.Text.RegularExpressions.Regex.Match(application.WindowTitle, rule.GroupPattern);
					if (match.Success && match.Groups.Count >= 2)
					{
						for (var index = 1; index < match.Groups.Count; ++index)
						{
							documentGroup = match.Groups[index].ToString().Trim();
							if (!string.IsNullOrEmpty(documentGroup))
								break;
						}
					}
				}

				string? documentFile = "";
				if (rule.NamePattern != null)
				{
					if (rule.NameReplacement != null)
					{
						if (!TryApplyRegex(application.WindowTitle, rule.NamePattern, rule.NameReplacement, out documentFile))
							continue;
					}
					else
					{
						var match = System.Text.RegularExpressions.Regex.Match(application.WindowTitle, rule.NamePattern);
						if (match.Success && match.Groups.Count >= 2)
						{
							for (var index = 1; index < match.Groups.Count; ++index)
							{
								documentFile = match.Groups[index].ToString().Trim();
								if (!string.IsNullOrEmpty(documentFile))
									break;
							}
						}
					}
				}
				else
					documentFile = documentGroup;

				if (!string.IsNullOrEmpty(documentGroup))
				{
					if (jumpListRecentFileRetriever.IsEnabled)
					{
						var (recentFilePath, isDefinite) = jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroup, application.ProcessId!.Value);
						documentInfo = new DocumentInfo
						{
							DocumentGroupName = documentGroup,
							DocumentName = recentFilePath ?? documentFile,
							DocumentType = "Document"
						};
						if (isDefinite)
						{
							if (recentFilePath != null || recentFileCache.CheckJumpListFileRetryExceeded(true))
								recentFileCache.Cache(application, documentInfo);
						}
					}
					else
					{
						documentInfo = new DocumentInfo
						{
							DocumentGroupName = documentGroup,
							DocumentName = documentFile,
							DocumentType = "Document"
						};
						recentFileCache.Cache(application, documentInfo);
					}
					return documentInfo;
				}
			}
			return null;
		}
	}

	private bool TryApplyRegex(string input, string regexPattern, string replacement, out string output)
	{
		var counter = 0;
		output = Regex.Replace(input, regexPattern, m =>
		{
			counter++;
			return m.Result(replacement);
		});
		return counter > 0;
	}

	public void Dispose()
	{
		lock (sync)
		{
			StopRulesFileWatcher();
		}
	}

	private void EnsureRulesFileWatcherStarted()
	{
		try
		{
			StopRulesFileWatcher();
			rulesFileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
			rulesFileWatcher.Changed += OnRulesFileChanged;
			rulesFileWatcher.Start();
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}
	}

	private void StopRulesFileWatcher()
	{
		if (rulesFileWatcher != null)
		{
			rulesFileWatcher.Changed -= OnRulesFileChanged;
			rulesFileWatcher.Stop();
			rulesFileWatcher = null;
		}
	}

	private void OnRulesFileChanged(object? sender, EventArgs e)
	{
		lock (sync)
		{
			rules = null;
		}
	}

	static Rule[] GetRules(string filePath)
	{
		try
		{
			var source = "";
			IOHelper.PerformIOActionWithRetry(() =>
			{
				if (File.Exists(filePath))
					source = File.ReadAllText(filePath, Encoding.UTF8);
			});
			return source
				.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
				.Where(x => !x.StartsWith("--") && x.IndexOfAny(new[] { '\t' }) > 0)
				.Select(x =>
				{
					var parts = x.Split('\t');
					return new Rule
					{
						ProcessName = parts[0].Trim(),
						GroupPattern = parts[1].Trim(),
						NamePattern = GetTrimmedField(parts, 2),
						GroupReplacement = GetTrimmedField(parts, 3),
						NameReplacement = GetTrimmedField(parts, 4),
					};
				})
				.ToArray();
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
			return Array.Empty<Rule>();
		}
	}

	internal static string? GetTrimmedField(string[] array, int index)
	{
		if (array.Length <= index)
			return null;
		var value = array[index]?.Trim();
		if (value != null && !string.IsNullOrEmpty(value))
			return value;
		return null;
	}

	class Rule
	{
		public string? ProcessName { get; set; }

		public string? GroupPattern { get; set; }

		public string? NamePattern { get; set; }

		public string? GroupReplacement { get; set; }

		public string? NameReplacement { get; set; }
	}
}
