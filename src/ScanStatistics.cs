/*
 * Collects scan statistics in two ways. Counters and timers are LongMetric objects that callers
 * reach through get-only properties and update in place. File counts and size sums are plain
 * fields set through ordinary setters. FilesProcessed, TimeToOpenFiles and TimeToHashFiles are
 * worked out from the metrics each time they are read, and ToString puts every value into one
 * comma- and newline-separated text. No locking is done in this class.
 */
using System;
using System.Diagnostics;

/// <summary>
/// A very simplified class used for collecting scan statistics.
/// </summary>
public sealed class ScanStatistics
{
  #region Fields

  #region Public Stopwatches

  /// <summary>
  /// Stores <see cref="OpenTimer"/>.
  /// </summary>
  private readonly LongMetric mOpenTimer = new LongMetric();

  /// <summary>
  /// Stores <see cref="HashTimer"/>.
  /// </summary>
  private readonly LongMetric mHashTimer = new LongMetric();

  #endregion // Public Stopwatches

  #region Public Counters

  /// <summary>
  /// These metric fields are readonly and created once, so each property below always returns the
  /// same instance for the life of the object. Counts are added up inside that instance rather than
  /// by swapping in a new one.
  /// </summary>
  private readonly LongMetric mScannedFolders = new LongMetric();
  private readonly LongMetric mBytesHaveBeenRead = new LongMetric();
  private readonly LongMetric mBytesCompared = new LongMetric();
  private readonly LongMetric mBytesHashed = new LongMetric();
  private readonly LongMetric mFilesOpened = new LongMetric();
  private readonly LongMetric mFileComparisonCount = new LongMetric();
  private readonly LongMetric mFilesAnalyzed = new LongMetric();
  private readonly LongMetric mFilesCompareIsEqual = new LongMetric();
  private readonly LongMetric mFilesDetectedAsLink = new LongMetric();
  private readonly LongMetric mHashesNotEqualsHits = new LongMetric();
  private readonly LongMetric mHashesEqualsHits = new LongMetric();
  private readonly LongMetric mHashes4KEqualsHits = new LongMetric();

  #endregion // Public Counters

  #region Public File and Directory Statistics

  /// <summary>
  /// Unlike the metrics, these plain fields are replaced whole through their setters. The two file
  /// counts are int, while the size sums are long so byte totals above 2,147,483,647 still fit.
  /// </summary>
  private int mFilesFound;
  private int mUniqFilesFound;

  private long mFullSizeFoundFiles;
  private long mFullSizeOnDiskFoundFiles;

  #endregion // Public File and Directory Statistics

  #endregion // Fields

  #region Constructor(s)

  /// <summary>
  /// Constructor that initializes all fields.
  /// </summary>
  public ScanStatistics()
  {
  }

  #endregion // Constructor(s)

  #region Methods

  #region Public (Overrides)

  /// <summary>
  /// Pretty prints collected statistics, for debugging purposes only.
  /// </summary>
  /// <returns></returns>
  public override string ToString()
  {
    // The two time values print as TimeSpan text and all other values use the N0 format. Every
    // entry after the first starts with a space after the newline, and the last entry has no
    // trailing separator.
    return
    (
      $"ScannedFolders: {ScannedFolders:N0}"                       + ",\n" +
      $" TimeToOpenFiles: {TimeToOpenFiles}"                       + ",\n" +
      $" FilesOpened: {FilesOpened:N0}"                            + ",\n" +
      $" FilesProcessed: {FilesProcessed:N0}"                      + ",\n" +
      $" FileComparisonCount: {FileComparisonCount:N0}"            + ",\n" +
      $" FilesAnalyzed: {FilesAnalyzed:N0}"                        + ",\n" +
      $" FilesCompareIsEqual: {FilesCompareIsEqual:N0}"            + ",\n" +
      $" FilesDetectedAsLink: {FilesDetectedAsLink:N0}"            + ",\n" +
      $" HashesNotEqualsHits: {HashesNotEqualsHits:N0}"            + ",\n" +
      $" HashesEqualsHits: {HashesEqualsHits:N0}"                  + ",\n" +
      $" Hashes4KEqualsHits: {Hashes4KEqualsHits:N0}"              + ",\n" +
      $" FilesFound: {FilesFound:N0}"                              + ",\n" +
      $" UniqFilesFound: {UniqFilesFound:N0}"                      + ",\n" +
      $" FullSizeFoundFiles: {FullSizeFoundFiles:N0}"              + ",\n" +
      $" FullSizeOnDiskFoundFiles: {FullSizeOnDiskFoundFiles:N0}"  + ",\n" +
      $" BytesHaveBeenRead: {BytesHaveBeenRead:N0}"                + ",\n" +
      $" BytesCompared: {BytesCompared:N0}"                        + ",\n" +
      $" BytesHashed: {BytesHashed:N0}"                            + ",\n" +
      $" TimeToHashFiles: {TimeToHashFiles}"
    );
  }

  #endregion // Public (Overrides)

  #region Public General Methods

  /// <summary>
  /// The number of files found.
  /// </summary>
  public int FilesFound
  {
    get { return mFilesFound;}
    set { mFilesFound = value; }
  }


  /// <summary>
  /// The number of uniq files found.
  /// </summary>
  public int UniqFilesFound
  {
    get { return mUniqFilesFound; }
    set { mUniqFilesFound = value; }
  }


  /// <summary>
  /// The sum of all file sizes found.
  /// </summary>
  public long FullSizeFoundFiles
  {
    get { return mFullSizeFoundFiles; }
    set { mFullSizeFoundFiles = value; }
  }


  /// <summary>
  /// The sum of all file sizes on disk found.
  /// </summary>
  public long FullSizeOnDiskFoundFiles
  {
    get { return mFullSizeOnDiskFoundFiles; }
    set { mFullSizeOnDiskFoundFiles = value; }
  }

  #endregion // Public General Methods

  #region Public Counters Member(s)

  /// <summary>
  /// Each property returns the shared metric instance itself, so a caller that updates it changes
  /// what this object reports.
  /// </summary>
  public LongMetric ScannedFolders      { get { return mScannedFolders; } }
  public LongMetric BytesHaveBeenRead   { get { return mBytesHaveBeenRead; } }
  public LongMetric BytesCompared       { get { return mBytesCompared; } }
  public LongMetric BytesHashed         { get { return mBytesHashed; } }
  public LongMetric FilesOpened         { get { return mFilesOpened; } }
  public LongMetric FileComparisonCount { get { return mFileComparisonCount; } }
  public LongMetric FilesAnalyzed       { get { return mFilesAnalyzed; } }
  public LongMetric FilesCompareIsEqual { get { return mFilesCompareIsEqual; } }
  public LongMetric FilesDetectedAsLink { get { return mFilesDetectedAsLink; } }
  public LongMetric HashesNotEqualsHits { get { return mHashesNotEqualsHits; } }
  public LongMetric HashesEqualsHits    { get { return mHashesEqualsHits; } }
  public LongMetric Hashes4KEqualsHits  { get { return mHashes4KEqualsHits; } }

  /// <summary>
  /// Total number of files that were compared or analyzed.
  /// </summary>
  public long FilesProcessed
  {
    // The sum is not stored and is worked out on every read. For example, 120 comparisons and 30
    // analyzed files give 150.
    get { return FileComparisonCount.Value + FilesAnalyzed.Value; }
  }

  #endregion // Public Counters Member(s)

  #region Public Timing Methods

  public LongMetric OpenTimer { get { return mOpenTimer; } }
  public LongMetric HashTimer { get { return mHashTimer; } }

  /// <summary>Time it took to open the files.</summary>
  public TimeSpan TimeToOpenFiles
  {
    // The timer value is treated as Stopwatch ticks, so dividing by Stopwatch.Frequency gives
    // seconds. At a frequency of 10,000,000, a value of 25,000,000 reads as 2.5 seconds. The
    // double cast keeps the fraction that integer division would drop.
    get { return TimeSpan.FromSeconds((double) OpenTimer.Value / Stopwatch.Frequency); }
  }

  /// <summary>Time it took to hash the files.</summary>
  public TimeSpan TimeToHashFiles
  {
    // This uses the same tick-to-seconds conversion as TimeToOpenFiles, applied to HashTimer.
    get { return TimeSpan.FromSeconds((double) HashTimer.Value / Stopwatch.Frequency); }
  }

  #endregion // Public Timing Methods
  #endregion // Methods
}
