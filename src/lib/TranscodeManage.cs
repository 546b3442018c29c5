/*
 * Runs a bundled ffmpeg executable on thread-pool work items to transcode, compress, crop, or cut
 * a video into a grid of overlapping square tiles. The public entry methods only queue work. The
 * worker methods build ffmpeg argument strings, start the process, wait for it to exit and check
 * the exit code. Results come back only through two events, raised on pool threads:
 * complete_Transcode carries an output path on success, or a key such as "dl_transcode_failed" on
 * failure, and progress_Transcode carries a percentage. A grid cut probes the resolution, pads the
 * video to the grid's aspect, then queues one work item per tile. A counter shared under a lock
 * decides when the whole grid is finished.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace CALVATO.lib
{
    class TranscodeManage
    {
        /// <summary>
        /// Static, so every instance shares this one lock, which guards the cutCount updates made
        /// by concurrent tile work items.
        /// </summary>
        private static object lockObj = new object();

        #region 公共事件定义
        /// <summary>
        /// The string is an output path when the result is true, and a short failure key (for
        /// example "dl_cut_failed") when it is false.
        /// </summary>
        public delegate void Delegate_Complete_Transcode(string filePathRoot,bool result);
        /// <summary>
        /// Each event starts with a do-nothing handler, so it can be raised without a null check
        /// even when no one has subscribed.
        /// </summary>
        public event Delegate_Complete_Transcode complete_Transcode = new Delegate_Complete_Transcode(emptyFunction);
        public delegate void Delegate_Progress_Transcode(int progress);
        /// <summary>
        /// Values raised are 5, 10, 25, 24 to 99 during tiling, and 100 on completion.
        /// </summary>
        public event Delegate_Progress_Transcode progress_Transcode = new Delegate_Progress_Transcode(emptyFunction);
        #endregion

        /// <summary>
        /// Counts finished tiles of the current grid cut. It is reset by unionCutProcess and
        /// changed only under lockObj; it belongs to the instance, so two grid cuts on one instance
        /// would share it.
        /// </summary>
        int cutCount = 0;
        public TranscodeManage()
        {
            // SetMaxThreads changes the process-wide pool, so creating any instance caps every
            // pool user at five worker threads, which also limits how many tile ffmpeg jobs run at
            // once.
            ThreadPool.SetMaxThreads(5, 5);
        }

        private static void emptyFunction(int progress) { }
        private static void emptyFunction(string filePathRoot,bool result) { }
        #region 公开服务：裁剪、转码
        /// <summary>
        /// Each of the four public methods returns as soon as the work is queued; the outcome is
        /// known only from the events.
        /// </summary>
        public void startUnionCut(CutObj cutObj)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(unionCutProcess), cutObj);
        }

        public void cropVideo(CropObj cropObj)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(cropVideoThread), cropObj);
        }
        
        public void transCode(TransObj transObj)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(transCodeThread), transObj);
        }

        public void compress(TransObj transObj)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(compressThread), transObj);
        }

        private void transCodeThread(object data)
        {
            TransObj transObj = (TransObj)data;
            // Output is always an .mp4 in the TransCoded folder under the application base
            // directory, named after the sanitised source name.
            string targetName = parseFileName(Path.GetFileNameWithoutExtension(transObj.filePath));
            String rootDir = AppDomain.CurrentDomain.BaseDirectory + "TransCoded\\";
            Directory.CreateDirectory(rootDir);
            string targetFile = rootDir + targetName + ".mp4";
            // When the source already sits in TransCoded under the same sanitised name, a
            // file-time suffix stops ffmpeg from writing over its own input.
            if (targetFile.Equals(transObj.filePath))
            {
                targetFile = rootDir + targetName + DateTime.Now.ToFileTime().ToString() + ".mp4";
            }

            // Only success is raised here; on failure syncTransCode has already raised the event
            // with a key rather than the target path.
            if (syncTransCode(transObj.filePath, targetFile, transObj.resolution, transObj.bitRate))
            {
                complete_Transcode(targetFile, true);
            }
        }

        private void compressThread(object data)
        {
            TransObj transObj = (TransObj)data;
            string targetName = parseFileName(Path.GetFileNameWithoutExtension(transObj.filePath));
            String rootDir = AppDomain.CurrentDomain.BaseDirectory + "TransCoded\\";
            Directory.CreateDirectory(rootDir);
            string targetFile = rootDir + targetName + ".mp4";
            if (targetFile.Equals(transObj.filePath))
            {
                targetFile = rootDir + targetName + DateTime.Now.ToFileTime().ToString() + ".mp4";
            }
            progress_Transcode(10);
            Process p = getFFmpegProcess();
            
            try
            {
                // Keeps the source frame size and applies only the bitrate, with 30 fps baseline
                // H.264 and stereo MP3 audio at 22050 Hz.
                string command = " -y -i \"" + transObj.filePath +
                    "\" -c:v libx264 -vprofile baseline -level 30 -r 30 -refs 1 -b:v " +
                    transObj.bitRate + " -c:a libmp3lame -ac 2 -ar 22050 -pix_fmt yuvj420p \"" + targetFile + "\"";
                p.StartInfo.Arguments = command;
                p.Start();
                // A non-zero exit code, like an exception thrown in this block, reports failure.
                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();
                if (exitCode != 0)
                {
                    complete_Transcode(targetFile, false);
                    return;
                }
                progress_Transcode(100);
                complete_Transcode(targetFile, true);
            }
            catch
            {
                complete_Transcode(targetFile, false);
            }
            
        }
        
        /// <summary>
        /// Blocks until ffmpeg exits. It returns true on exit code 0 without raising an event,
        /// leaving success to the caller, and raises complete_Transcode before every false return.
        /// The optional process lets the tile handler reuse its own process object.
        /// </summary>
        private bool syncTransCode(string filePath, string targetFile,  string resolution , string bitRate, Process process = null)
        {
            if (process == null)
            {
                process = getFFmpegProcess();
            }

            try
            {
                string command = getTransCodeCommand(filePath, targetFile, resolution, bitRate);
                // Null when the resolution probe failed, which has raised its own failure event.
                if (command == null)
                {
                    return false;
                }
                // An empty command means checkFileType did not recognise the file type.
                if (string.IsNullOrEmpty(command))
                {
                    complete_Transcode("dl_invalid_file", false);
                    return false;
                }
                process.StartInfo.Arguments = command;
                process.Start();
                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Close();
                if (exitCode != 0)
                {
                    complete_Transcode("dl_transcode_failed", false);
                    return false;
                }
            }
            catch
            {
                complete_Transcode("dl_transcode_failed", false);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// The crop string is inserted as-is after "crop=", so it must follow ffmpeg's crop filter
        /// syntax, such as w:h:x:y.
        /// </summary>
        private void cropVideoThread(object data)
        {
            // Starts empty, so a failure before the cast or assignment reports "" as the path.
            string resultPath = "";
            try
            {
                CropObj obj = (CropObj)data;
                progress_Transcode(10);
                Process p = getFFmpegProcess();
                resultPath = obj.resultPath;
                p.StartInfo.Arguments = " -y -i \"" + obj.filePath +
                    "\" -vf crop=" + obj.crop + " \"" + resultPath + "\"";
                p.StartInfo.CreateNoWindow = true; //表示无黑色命令行窗口
                p.StartInfo.UseShellExecute = false; //不使用操作系统的shell运行
                p.Start();
                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();
                if (exitCode != 0)
                {
                    complete_Transcode(resultPath, false);
                    return;
                }
            }
            catch
            {
                complete_Transcode(resultPath, false);
                return;
            }
            
            progress_Transcode(100);
            complete_Transcode(resultPath, true);
        }

        /// <summary>
        /// Chooses the 64-bit or 32-bit bundled build by OS bitness, under the startup folder.
        /// Callers set Arguments and any stream redirection before calling Start.
        /// </summary>
        public Process getFFmpegProcess()
        {
            Process p = new Process();
            p.StartInfo.CreateNoWindow = true; //表示无黑色命令行窗口
            p.StartInfo.UseShellExecute = false; //不使用操作系统的shell运行
            if (Environment.Is64BitOperatingSystem)
            {
                p.StartInfo.FileName = System.Windows.Forms.Application.StartupPath.Trim() + "//ffmpeg-latest-win64-static//bin//ffmpeg.exe";
            }
            else
            {
                p.StartInfo.FileName = System.Windows.Forms.Application.StartupPath.Trim() + "//ffmpeg-latest-win32-static//bin//ffmpeg.exe";
            }
            return p;
        }
        
        /// <summary>
        /// Builds the layout for a 1300x512 target. It returns empty when the source is 2:1 or
        /// wider, and the caller then falls back to a plain scale; null when the resolution probe
        /// failed, after raising the failure event.
        /// </summary>
        private string zhuXinPinCodeCommand(string sourceFile, string targetFile,string bitRate, string type)
        {
            String command = "";

            VideoObj videoObj = getVideoResolution(sourceFile);
            if (videoObj == null)
            {
                complete_Transcode("dl_get_resolution_failed",false);
                return null;
            }

            // For a square source, two copies are scaled to 512x512. The first is padded into
            // 1300x512 at x=69 and the second is overlaid at x=719, which leaves 69 px on the
            // left, 138 px between (719-581) and 69 px on the right.
            if (videoObj.width == videoObj.height)
            {
                if ("video".Equals(type))
                {
                    command = " -y -i \"" + sourceFile + "\" -i \"" + sourceFile + "\" -filter_complex \"[0:v]scale=512:512,pad=1300:512:69:0[a];[1:v]scale=512:512[b];[a][b]"
                        + "overlay=719\" -c:v libx264 -vprofile baseline -level 30  -r 30 -refs 1 -b:v " + bitRate + " -c:a"
                        + " libmp3lame -ac 2 -ar 22050 -pix_fmt yuvj420p \"" + targetFile + "\"";
                }else if ("gif".Equals(type))
                {
                    // -f gif forces the GIF demuxer on the first input only.
                    command = " -y -f gif -i \"" + sourceFile + "\" -i \"" + sourceFile + "\" -filter_complex \"[0:v]scale=512:512,pad=1300:512:69:0[a];[1:v]scale=512:512[b];[a][b]"
                        + "overlay=719\" -c:v libx264 -vprofile baseline -level 30  -r 30 -refs 1 -b:v " + bitRate + " -c:a"
                        + " libmp3lame -ac 2 -ar 22050 -pix_fmt yuvj420p \"" + targetFile + "\"";
                }else if ("image".Equals(type))
                {
                    command = " -y -loop 1 -i \"" + sourceFile + "\" -i \"" + sourceFile + "\" -filter_complex \"[0:v]scale=512:512,pad=1300:512:69:0[a];[1:v]scale=512:512[b];[a][b]"
                        + "overlay=719\" -c:v libx264 -vprofile baseline -level 30  -r 30 -refs 1 -b:v " + bitRate + " -pix_fmt yuvj420p -t 5 \"" + targetFile + "\"";
                }

                return command;
            }

            // This is integer division: 1920x1080 gives 1 and takes this branch, while 2000x1000
            // gives 2 and returns empty. Portrait sources give 0 and land here as well.
            if (videoObj.width / videoObj.height < 2)
            {
                if ("video".Equals(type))
                {
                    // The source is scaled to height 512 and placed at the left of the 1300-wide
                    // canvas. Because width is under twice the height, the scaled width stays
                    // below 1024.
                    command = " -y -i \"" + sourceFile + "\" -vf \"scale=-1:512,pad=1300:512:0:0\" -c:v libx264 -vprofile baseline -level 30  -r 30 -refs 1 -b:v "
                        + bitRate + " -c:a libmp3lame -ac 2 -ar 22050 -pix_fmt yuvj420p \"" + targetFile + "\"";
                }else if ("gif".Equals(type))
                {
                    command = " -y -f gif -i \"" + sourceFile + "\" -vf \"scale=-1:512,pad=1300:512:0:0\" -c:v libx264 -vprofile baseline -level 30  -r 30 -refs 1 -b:v "
                        + bitRate + " -c:a libmp3lame -ac 2 -ar 22050 -pix_fmt yuvj420p \"" + targetFile + "\"";
                }else if ("image".Equals(type))
                {
                    command = " -y -loop 1 -i \"" + sourceFile + "\" -vf \"scale=-1:512,pad=1300:512:0:0\" -c:v libx264 -vprofile baseline -level 30  -r 30 -refs 1 -b:v "
                        + bitRate + " -pix_fmt yuvj420p -t 5 \"" + targetFile + "\"";
                }

                // An unrecognised type reaches here with command still empty, so it also falls
                // back to the generic path.
                return command;
            }

            return "";
        }
        
        /// <summary>
        /// Returns empty for an unrecognised type, and null when the special layout's resolution
        /// probe failed. Only the exact string "1300x512" tries the special layout; any other size
        /// is passed to -s unchanged.
        /// </summary>
        private string getTransCodeCommand(string sourceFile, string targetFile,string resolutionStr, string bitRate)
        {
            String fullName = Path.GetFileName(sourceFile);
            string resolution = "";
            // An empty resolution omits -s, so ffmpeg keeps the source frame size.
            if (!string.IsNullOrEmpty(resolutionStr))
            {
                resolution = " -s " + resolutionStr;
            }
            string command = "";

            string type = checkFileType(fullName.ToLower());
            if (resolutionStr.Equals("1300x512"))
            {
                command = zhuXinPinCodeCommand(sourceFile, targetFile, bitRate, type);
                // A null result from a failed probe is not equal to "", so null is returned here
                // and syncTransCode treats it as already reported.
                if (command != "")
                {
                    return command;
                }
            }
            
            if ("video".Equals(type))
            {
                // Setting -maxrate equal to -b:v with a 2M buffer caps bitrate peaks.
                command = " -y -i \"" + sourceFile + "\" -c:v libx264 -vprofile baseline -level 30" + resolution + " -r 30 -refs 1 -b:v "
                    + bitRate + " -maxrate " + bitRate + " -bufsize 2M -c:a libmp3lame -ac 2 -ar 22050 -pix_fmt yuvj420p \"" + targetFile + "\"";
            }
            else if ("gif".Equals(type))
            {
                command = " -y -f gif -i \"" + sourceFile + "\" -c:v libx264 -vprofile baseline -level 30" + resolution + " -r 30 -refs 1 -b:v "
                    + bitRate + " -maxrate " + bitRate + " -bufsize 2M -c:a libmp3lame -pix_fmt yuvj420p \"" + targetFile + "\"";
            }
            else if ("image".Equals(type))
            {
                // The still image is looped and cut at five seconds by -t 5.
                command = " -y -loop 1 -i \"" + sourceFile + "\" -c:v libx264 -vprofile baseline -level 3" + resolution + " -r 30 -refs 1 -b:v "
                    + bitRate + " -maxrate " + bitRate + " -bufsize 2M -c:a libmp3lame -pix_fmt yuvj420p -t 5 \"" + targetFile + "\"";
            }
            return command;
        }
        
        private String checkFileType(String fullName)
        {
            // These are substring checks, with video checked first: "a.mp4.jpg" counts as video.
            // The matching is case-sensitive, so the caller lowercases the name first.
            if (fullName.Contains(".mp4") || fullName.Contains(".avi") || fullName.Contains(".mov") || fullName.Contains(".wmv")
                || fullName.Contains(".mkv") || fullName.Contains(".rmvb") || fullName.Contains(".flv") || fullName.Contains(".webm"))
            {
                return "video";
            }
            else if (fullName.Contains(".gif"))
            {
                return "gif";
            }
            else if (fullName.Contains(".jpg") || fullName.Contains(".jpeg") || fullName.Contains(".bmp") || fullName.Contains(".png"))
            {
                return "image";
            }
            return "";
        }

        /// <summary>
        /// Runs ffmpeg with only an input and no output file. ffmpeg then prints the stream details
        /// to stderr, which is scanned here; any exception yields null.
        /// </summary>
        private VideoObj getVideoResolution(string videoPath)
        {
            try
            {
                //获取视频分辨率
                Process p = getFFmpegProcess();
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.Arguments = " -i \"" + videoPath + "\"";
                p.Start();

                string line = p.StandardError.ReadLine();
                //正则表达式，用来匹配分辨率 widthxheight
                Regex reg = new Regex(@"(\d{2,6})x(\d{2,6})", RegexOptions.Compiled);
                // The first text matching 2 to 6 digits, "x", then 2 to 6 digits wins.
                Match match = reg.Match(line == null ? "" : line);
                //有的视频格式，会有多行以Stream开头的，需要一直读取，省市直到读到有wxh格式的为止
                while (!match.Success && line != null)
                {
                    line = p.StandardError.ReadLine();
                    match = reg.Match(line == null ? "" : line);
                }
                // The rest of stderr is read before waiting, so ffmpeg never blocks on a full pipe.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                string[] wxh = new string[] { };
                // Group 0 always exists, so when nothing matched its value is empty, Split returns
                // one element, and the method falls through to null.
                if (match.Groups.Count > 0)
                {
                    wxh = match.Groups[0].ToString().Split('x');
                }
                p.Close();
                if (wxh.Length > 1)
                {
                    // For example, "1920x1080" gives width 1920 and height 1080.
                    return new VideoObj(Convert.ToInt32(wxh[0]), Convert.ToInt32(wxh[1]));
                }
            }
            catch
            {
            }
            return null;
        }

        private string parseFileName(String fileName)
        {
            // For example, "My Clip (1)" becomes "My_Clip_1".
            fileName = fileName.Replace(" ", "_");
            fileName = fileName.Replace("(", "");
            fileName = fileName.Replace(")", "");
            fileName = fileName.Replace("&", "");
            fileName = fileName.Replace("'", "");
            fileName = fileName.Replace("`", "");
            fileName = fileName.Replace(";", "");
            fileName = fileName.Replace(",", "");
            return fileName;
        }

        /// <summary>
        /// 裁剪用这个方法
        /// </summary>
        /// <param name="cutObj"></param>
        private void unionCutProcess(object cutObj)
        {
            // Returns right after queuing the tiles; the handler of whichever tile finishes last
            // raises completion.
            CutObj cut = (CutObj)cutObj;
            // Rejects only when both counts are at most one, so a 1x3 strip proceeds.
            if (cut.row <= 1 && cut.column <= 1)
            {
                complete_Transcode.Invoke("errorRowColumn", false);
                return;
            }
            //先按比例算出padd
            VideoObj videoObj = getVideoResolution(cut.filePath);
            if (videoObj == null)
            {
                complete_Transcode.Invoke("dl_get_resolution_failed", false);
                return;
            }
            progress_Transcode.Invoke(5);
            String fullName = Path.GetFileNameWithoutExtension(cut.filePath);
            string fileName = parseFileName(fullName);
            string end = Path.GetExtension(cut.filePath);
            // The output folder is named after the file and grid, for example "clip_2x3"; it is
            // emptied on each run, and files that cannot be deleted are left in place.
            String rootPath = AppDomain.CurrentDomain.BaseDirectory + "TransCoded\\" + fileName + "_"
                + cut.row.ToString() + "x" + cut.column.ToString() + "\\";

            Directory.CreateDirectory(rootPath);
            foreach (var item in Directory.GetFiles(rootPath))
            {
                try
                {
                    File.Delete(item);
                }
                catch
                {

                }
            }
            //padd大小
            Process p = getFFmpegProcess();
            int diameter = cut.diameter;
            // Neighbouring tiles overlap. The step is half the diameter times 1.414, plus one, and
            // the halving is integer: diameter 100 gives 50*1.414=70.7, truncated to 70, then 71.
            int overlayWH = (int)((diameter / 2) * 1.414) + 1;
            // With diameter 100, 3 columns and 2 rows: paddW = 100+71*2 = 242 and paddH = 100+71 =
            // 171.
            int paddW = diameter + overlayWH * (cut.column - 1);
            int paddH = diameter + overlayWH * (cut.row - 1);
            double whRatio = (double)paddW / videoObj.width;
            // Negative when the grid is relatively taller than the video compared with the width
            // ratio.
            double lastRatio = whRatio - (double)paddH / videoObj.height;
            String paddArg = "";
            if (lastRatio < 0)
            {//ratio小说明应该pad高度

                // For 1920x1080, the ratios are 0.1260 and 0.1583, so lastRatio is negative. The
                // height is padded to (int)(171/0.1260) = 1356 with a top offset of 138, and the
                // width stays 1920.
                paddArg = "pad=" + videoObj.width + ":" + ((int)(paddH / whRatio))
               + ":0:" + (int)(((paddH / whRatio) - videoObj.height) / 2) + ":black";
            }
            else if (lastRatio > 0)
            {
                // When padding the width, whRatio switches to the height-based scale, so tile
                // sizes below are measured along the axis left unchanged.
                whRatio = (double)paddH / videoObj.height;
                paddArg = "pad=" + (int)(paddW / whRatio) + ":"
                + videoObj.height + ":" + (int)(((paddW / whRatio) - videoObj.width) / 2) + ":0:black";
            }
            String paddPath = rootPath + fileName + "_pad" + end;
            if (lastRatio != 0)
            {
                try
                {
                    string padCMD = " -y -i \"" + cut.filePath + "\" -vf \"" + paddArg + "\" \"" + paddPath + "\"";
                    p.StartInfo.Arguments = padCMD;
                    p.Start();
                    p.WaitForExit();
                    p.Close();
                }
                catch
                {
                    complete_Transcode.Invoke("dl_pad_failed", false);
                    return;
                }
            }
            else
            {
                // Equal aspect skips padding, and tiles are cropped straight from the source.
                paddPath = cut.filePath;
            }

            progress_Transcode.Invoke(25);


            // Converts the diameter and step into padded-video pixels: 100/0.1260 rounds to 793
            // and 71/0.1260 to 563. With 3 columns, the last tile starts at 1126 and ends at 1919,
            // inside the 1920 width.
            int cutD = Convert.ToInt32(diameter / whRatio);
            int overlayD = Convert.ToInt32(overlayWH / whRatio);
            //开始裁剪与overLaylay压制
            int total = cut.row * cut.column;
            // Every tile's transcode target is diameter x diameter.
            string resolution = diameter.ToString() + "x" + diameter.ToString();
            // Reset before any tile is queued, so the completion check below counts only this run.
            cutCount = 0;
            for (int y = 0; y < cut.row; y++)
            {
                for (int x = 0; x < cut.column; x++)
                {
                    // Cut files are named with 1-based "_row_col".
                    string targetfile = rootPath + fileName + "_" + (y + 1).ToString() + "_" + (x + 1).ToString() + end;
                    string cutCMD = " -y -i \"" + paddPath + "\" -vf \"crop=" + cutD + ":" + cutD + ":"
                        + (overlayD * x) + ":" + (overlayD * y) + "\" \"" + targetfile + "\"";

                    CutAndTrans cutAndTrans = new CutAndTrans();
                    // The result name below uses row and column in that order, matching the
                    // _row_col cut name.
                    cutAndTrans.row = y;
                    cutAndTrans.column = x;
                    cutAndTrans.total = total;
                    cutAndTrans.cutCommand = cutCMD;
                    cutAndTrans.cutTarget = targetfile;
                    cutAndTrans.rootName = rootPath + fileName;
                    cutAndTrans.resolution = resolution;
                    cutAndTrans.bitRate = cut.bitRate;
                    cutAndTrans.needTrans = cut.needTrans;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(cutAndTranscodeThreadHandler), cutAndTrans);
                }
            }


        }

        /// <summary>
        /// Crops one tile, optionally transcodes it to "_result_row_col.mp4", then updates the
        /// shared counter under the lock.
        /// </summary>
        private void cutAndTranscodeThreadHandler(object data)
        {
            CutAndTrans cutAndTrans = (CutAndTrans)data;
            bool success = true;
            try
            {
                // The same Process object is passed on to syncTransCode, so the ffmpeg path and
                // window settings carry over to the transcode.
                Process p = getFFmpegProcess();
                p.StartInfo.Arguments = cutAndTrans.cutCommand;
                p.Start();
                p.WaitForExit();
                p.Close();
                // When needTrans is false, success stays true unless an exception was thrown.
                if (cutAndTrans.needTrans)
                {
                    success = syncTransCode(cutAndTrans.cutTarget,
                        cutAndTrans.rootName + "_result_" + (cutAndTrans.row + 1).ToString() + "_" + (cutAndTrans.column + 1).ToString() + ".mp4"
                        , cutAndTrans.resolution, cutAndTrans.bitRate,p);
                }
            }
            catch (Exception)
            {
                success = false;
            }
            lock (lockObj)
            {
                cutCount++;
                // After the first failure cutCount is negative, so every later tile lands in the
                // else branch and raises the failure again, and the total is never reached.
                if (success && cutCount > 0)
                {
                    // Maps finished tiles onto 24 to 99: with 3 of 6 done this is 24+37 = 61, and
                    // the last tile gives 99 before the 100 below.
                    int progress = 24 + (int)(((double)cutCount / cutAndTrans.total) * 75);
                    progress_Transcode.Invoke(progress);
                }
                else
                {
                    cutCount = -10000;
                    complete_Transcode.Invoke("dl_cut_failed", false);
                }
                // Reached only by the tile that finishes last with no failure so far. rootName is
                // the folder plus file-name prefix, not the folder itself.
                if (cutCount == cutAndTrans.total)
                {
                    progress_Transcode.Invoke(100);
                    complete_Transcode.Invoke(cutAndTrans.rootName, true);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Job data for one tile. row and column are zero-based.
    /// </summary>
    class CutAndTrans
    {
        public int row;
        public int column;
        public int total;
        public String rootName;
        public string cutCommand;
        public string cutTarget;
        public string resolution;
        public string bitRate;
        public bool needTrans;

    }
    /// <summary>
    /// Frame size found by the resolution probe.
    /// </summary>
    class VideoObj
    {
        public int width;
        public int height;
        public VideoObj(int width,int height)
        {
            this.width = width;
            this.height = height;
        }
    }
    /// <summary>
    /// The caller supplies both the crop expression and the output path.
    /// </summary>
    class CropObj
    {
        public string filePath;
        public string crop;
        public string resultPath;
    }

    /// <summary>
    /// resolution is either empty, to keep the source size, or a WxH string; "1300x512" selects the
    /// special layout.
    /// </summary>
    class TransObj
    {
        public String filePath;
        public string bitRate;
        public string resolution;
        public TransObj(String filePath, string bitRate, string resolution)
        {
            this.filePath = filePath;
            this.bitRate = bitRate;
            this.resolution = resolution;
        }
    }
    /// <summary>
    /// needTrans defaults to true, and bitRate defaults to "1M", which is passed to -b:v.
    /// </summary>
    class CutObj
    {
        public int row;
        public int column;
        public int diameter;
        public String filePath;
        public string bitRate;
        public bool needTrans = true;

        public CutObj(int row, int column, int diameter, String filePath,string bitRate = "1M")
        {
            this.row = row;
            this.column = column;
            this.diameter = diameter;
            this.filePath = filePath;
            this.bitRate = bitRate;
        }
    }
}
