/*
 * Converts a UML state machine exported as XMI into a nested XML state description by treating
 * both files as lists of text lines. Main takes a folder, picks its .xmi and .xml file, saves the
 * state and service lines of the existing XML, keeps only the state, activity and stereotype lines
 * of the XMI, and then runs a fixed chain of passes. Each pass edits and returns the same list,
 * and the result is written back to the XML file after every pass. Passes delete lines by turning
 * them into empty strings, which WriteData skips, so a ReReadData round trip compacts the list.
 * Later passes depend on lines that earlier passes moved, merged or tagged, so the order of the
 * passes matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ConsoleApplication1
{
	class Program
	{
		/// <summary>
		/// Needs exactly one argument naming an existing directory. Otherwise it prints a message
		/// and returns before any file is opened or created.
		/// </summary>
		static void Main(string[] args)
		{
			/*if argument count is unequally 1, than error*/
			if (args.Length != 1)
			{
				Console.WriteLine("Bitte Parameter \"Pfadname\" eingeben !!!");
				return;
			}
			/*the argument is no directory, than error*/ 
			if (Directory.Exists(args[0]) == false)
			{
				Console.WriteLine("ungültige Pfadname");
				return;
			}
			/*get path from args*/
			string path = args[0];

			/*find xmi and xml files in specified path*/
			Dictionary<string, string> dictionary = FindXmiAndXmlFilesFromFolder(path);
			
			/*start...*/			
			Console.WriteLine("StarUML state machine xmi to Northwind state machine xml");
			Console.WriteLine("(c) Northwind GmbH 2012");
			Console.WriteLine("START!!!");
			
			/*get xmi file*/
			string fileName = dictionary["xmi"];
			/*get xml file*/
			string xmlFile = dictionary["xml"];
			
			/* Erhalte Informationen welche beim zweiten durchgang von der xml-Datei gelescht werden
			 * und setze diese nacher wider ein.*/
            /*read old xml file*/
            List<string> oldlist = ReadOld(xmlFile);
			
			/*read staruml xmi file*/
			string hsm_service_name;
			// ReadOld has already run at this point, before the first WriteData. That order
			// matters because every WriteData truncates the XML file, and the old lines would be
			// lost.
			int i = 0;
            int j = 0;
            List<string> list = ReadData(fileName);
			// The service name is cut from the first kept line. It starts five characters past the
			// first "name", which is just past name=, and ends at the last "UML". Quotes and
			// spaces are then removed, so a slice of "Motor Ctrl" followed by a space becomes
			// MotorCtrl.
			i = list[0].IndexOf("name") + 5;
			j = list[0].LastIndexOf("UML");
            hsm_service_name = list[0].Substring(i, j - i);
            hsm_service_name = hsm_service_name.Replace("\"", "");
            hsm_service_name = hsm_service_name.Replace(" ", "");
			
			/*remove first top state*/
			/*remove first null state*/
			/*remove last top state*/
			/*remove last null state*/
			list = RemoveTopState(list);
            /*write the remove file*/
            WriteData(xmlFile, list);
			
			/*restruct the state from the file*/
			Console.WriteLine("Remove state...");
			// Each progress message names the pass that has just finished. Writing after each pass
			// leaves the XML file holding the result of the latest pass.
			list = RestructState(list);
            /*write restruct file*/
            WriteData(xmlFile, list);
			
			/*set composite state to the file*/
			Console.WriteLine("Restruct state...");
			list = SetComposite(list);
			/*write composite state file*/
			WriteData(xmlFile, list);
			
			/*set function to the file*/
			Console.WriteLine("Set composite...");
			list = SetFunction(list);
			/*write function file*/
			WriteData(xmlFile, list);
			
			/*set function standard to the file*/
			Console.WriteLine("Set functions...");
			list = Createdefault_fct(list);
			/*write function standard file*/
			WriteData(xmlFile, list);
			
			/*set callback to the file*/	
			Console.WriteLine("Create function...");
	        list = Createcallbacks(list);	
	        /*write callback file*/
            WriteData(xmlFile, list);

            /*link state type to the file*/
            Console.WriteLine("Create callback...");
            list = Linkstatetype(list);
            /*write link state type file*/
            WriteData(xmlFile, list);

            Console.WriteLine("Link state type...");
            // Reading the file back drops the lines the previous pass blanked, because WriteData
            // skipped them. The next pass therefore sees neighbouring lines with no empty entries
            // between them, which matters for its i + 1 and i + 3 offsets.
            list = ReReadData(xmlFile);
	        WriteData(xmlFile, list);
            /*switch callback and function to the file*/
            list = Switchcallbacksfunction(list);
            /*write callback and function file*/
            WriteData(xmlFile, list);

            Console.WriteLine("Switch callback function...");
            list = ReReadData(xmlFile);
	        WriteData(xmlFile, list);
			/*set structure to the file*/
            list = SetStructur(list);	
	        /*write structure file*/
            WriteData(xmlFile, list);

	        Console.WriteLine("Set structure...");
            list = ReReadData(xmlFile);
	        WriteData(xmlFile, list);
			/*add header to the file*/
            list = AddHeader(list);
			/*write header file*/
            WriteData(xmlFile, list);

            Console.WriteLine("Add header...");
            // The declaration goes to index 0 and the wrapper start tag to index 1, so both come
            // before every state line. The path attribute holds the full XML path found in the
            // folder.
            list.Insert(0,"<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			
			/*<hsm_service> element with attributes name and path*/
			list.Insert(1, "<hsm_service name=\"" + hsm_service_name + "\" " + "path=\"" + xmlFile + "\">");
			list.Add("</hsm_service>");
            /*write header file*/
            WriteData(xmlFile, list);

            // Names that carried a leading "!" in the XML from before this run get that prefix
            // back, and the file is written one last time.
            list = CheckOld(list, oldlist);
            WriteData(xmlFile, list);

			/*finish*/
			Console.WriteLine("FINISH!!!");
		}
		
		/*read the state, activity and stereotype lines of the xmi file*/
		private static List<string> ReadData(string fileName)
		{
			// Opening uses FileMode.Open, which throws if the file is missing. Lines without any
			// of the listed tags are dropped, so the list keeps the tag lines in file order with
			// their indentation removed.
			List<string> list = new List<string>();
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
			{
				using (StreamReader streamReader = new StreamReader(fileStream))
				{
					while (!streamReader.EndOfStream)
					{
						string line = streamReader.ReadLine();					
						
						/*keep only lines with states, activities and stereotypes*/                
                		if (line.Contains("UML:CompositeState") || line.Contains("UML:SimpleState") || 
                		    line.Contains("UML:State.doActivity") || line.Contains("UML:State.entry") || 
                		    line.Contains("UML:State.exit") || line.Contains("UML:Stereotype"))
						{							
							line = Rename(line);							
							line = line.Trim();
							list.Add(line);
						}						
					}
				}
			}

			return list;
		}
		
		/*rename the UML tags and remove unused attributes*/
		private static string Rename(string actual)
		{
			// Only the colon forms of the tags are renamed. Text such as UMLCompositeState or
			// UMLTransition without a colon, as in identifier values, survives, and later passes
			// search for it. UML:Stereotype is also left unchanged.
			actual = actual.Replace("UML:CompositeState", "state");
			actual = actual.Replace("UML:SimpleState", "state");
			actual = actual.Replace("UML:State.doActivity", "active");
			actual = actual.Replace("UML:State.entry>", "entry");
			actual = actual.Replace("UML:State.exit", "exit");
			
			// Attribute keys are removed but their quoted values stay, so xmi.id="X" becomes "X".
			// The words public, private, false and true are erased wherever they occur in the
			// line.
			actual = actual.Replace("xmi.id=", "");
			actual = actual.Replace("visibility=", "");
			actual = actual.Replace("public", "");
			actual = actual.Replace("private", "");
			actual = actual.Replace("isSpecification=", "");
			actual = actual.Replace("false", "");
			actual = actual.Replace("true", "");
			actual = actual.Replace("stateMachine=", "");
			actual = actual.Replace("isConcurrent=", "");
			
			return actual;
		}
		/*empty the first two and the last two lines that contain state*/
		private static List<string> RemoveTopState(List<string> datei)
        {
	        // Each loop blanks the first match it finds, and the next loop skips that blanked
	        // line. For lines A(state), B(state), C, D(state), E(state), the four loops blank A,
	        // B, E and D, leaving only C. "state" also matches state.subvertex lines.
	        int i = 0;
			for (;i < datei.Count; i++)
	        {   
	        	if (datei[i].Contains("state"))
	        	{
	        		(datei[i]) = (datei[i]).Trim().Remove(0);
                    break;
	        	}
	        }

			i = 0;
			for (; i < datei.Count; i++)
            {   
	        	if (datei[i].Contains("state"))
	        	{
	        		(datei[i]) = (datei[i]).Trim().Remove(0);
                    break;
	        	}
	        }
	        
	        // The backward loops stop at i > 0, so index 0 is never examined from this end.
	        i = datei.Count - 1;
			for (; i > 0; i--)
            {   
	        	if (datei[i].Contains("state"))
	        	{
	        		(datei[i]) = (datei[i]).Trim().Remove(0);
                    break;
	        	}
	        }
	        
	        i = datei.Count - 1;
			for (; i > 0; i--)
            {   
	        	if (datei[i].Contains("state"))
	        	{
	        		(datei[i]) = (datei[i]).Trim().Remove(0);
                    break;
	        	}
	        }
	        return datei;
        }

		/*write all non-empty lines to the file*/
        private static void WriteData(string fileName, List<string> datei)
        {
            // FileMode.Create truncates or creates the file. Null, empty and whitespace-only
            // entries are not written, which is how blanked lines disappear from the file,
            // although the list passed in still holds them.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    foreach (string line in datei)
                    {						
						if (string.IsNullOrWhiteSpace(line) == false)
						  streamWriter.WriteLine(line);						
                    }
                }
            }
        }
		
		/*search the whole file*/
        private static List<string> RestructState(List<string> datei)
        {
			// First phase: it finds the last line containing "subvertex" and blanks it. It then
			// moves every following non-empty line, up to and including the next line containing
			// "state", into tempList and blanks the originals.
			int i = datei.Count - 1;
			int j;
            List<string> tempList = new List<string>();

            for(; i >= 0; i--)
			{
				/*if the actual line contains a sub state deliver the next state that follows*/
				if(datei[i].Contains("subvertex"))
				{
					j = i;
					datei[j] = datei[j].Trim().Remove(0);

					// The index is advanced before the "state" test. The test therefore looks at
					// the line after the one just taken, and the walk ends without a match once j
					// reaches the last index.
					while(j != (datei.Count - 1))
	  				{	
						if(datei[j].Length == 0)
						{
							j++;
						}
						else
						{
							tempList.Add(datei[j]);						
							(datei[j]) = (datei[j]).Trim().Remove(0);
							j++;
						}
						
						if(datei[j].Contains("state"))
						{						
							tempList.Add(datei[j]);
							(datei[j]) = (datei[j]).Trim().Remove(0);
							break;	
						}
					}
					break;
				}
			}
            
			i = 0;
			/*deliver line that contains subvertex and insert the background*/
			for(; i < datei.Count; i++)
			{
				// Second phase: the first remaining "subvertex" line is blanked, and the block
				// taken in the first phase is inserted at its position. This moves that block up
				// to where the first subvertex tag was.
				if(datei[i].Contains("subvertex"))
				{
					datei[i] = datei[i].Trim().Remove(0);
					datei.InsertRange(i, tempList);
					break;
				}
			}

            i = 0;
            j = 0;
            bool restructflag = false;
            tempList.Clear();

            // Third phase: for each opening "<state.subvertex" line, it searches from the end for
            // a closing tag. It blanks the closing tag, takes the lines after it up to the next
            // "state" line, blanks the opening line and inserts the taken lines in its place.
            for (; i < datei.Count; i++)
            {
                if (datei[i].Contains("<state.subvertex"))
                {
                    j = datei.Count - 1;
                    for (; j >= 0; j--)
                    {
                        if (datei[j].Contains("</state.subvertex"))
                        {
                            datei[j] = datei[j].Trim().Remove(0);

                            while (j != (datei.Count - 1))
                            {
                                if (datei[j].Length == 0)
                                {
                                    j++;
                                }
                                else
                                {
                                    tempList.Add(datei[j]);
                                    (datei[j]) = (datei[j]).Trim().Remove(0);
                                    j++;
                                }

                                if (datei[j].Contains("state"))
                                {
                                    tempList.Add(datei[j]);
                                    (datei[j]) = (datei[j]).Trim().Remove(0);
                                    datei[i] = datei[i].Trim().Remove(0);
                                    // InsertRange shifts every later line down. The restructflag
                                    // exit stops the backward search as soon as one block has been
                                    // moved for this opening tag.
                                    datei.InsertRange(i, tempList);
                                    restructflag = true;
                                    tempList.Clear();
                                    break;
                                }
                            }
                        }

                        if (restructflag == true)
                        {
                            restructflag = false;
                            break;
                        }
                    }
                }
            }

            return datei;
		}
		
		/*restruct the composite state*/
		private static List<string> SetComposite(List<string> datei)
		{
            /*
             This moves the last composite state line behind the state it belongs to.
             */
			int i = datei.Count() - 1;
			// From the end, the last line containing UMLCompositeState is moved into tempList and
			// blanked. state_tag_string keeps that line from the first UMLCompositeState up to its
			// last "/>". If either marker is missing, nothing is moved.
			List<string> tempList = new List<string>(); //holds a list of all substates for the offending state
			string state_tag_string = "" ; //will hold the match to a state tag.  

			for(;i > 0; i--)
			{
				/*if the actual line contains a sub state deliver the last line before the sub state*/
				if(datei[i].Contains("UMLCompositeState"))
				{
					state_tag_string = datei[i]; //matched end of state tag.
					int Start_position = state_tag_string.IndexOf("UMLCompositeState") ;
					int End_position = state_tag_string.LastIndexOf("/>");
					if (End_position < 0 || Start_position < 0) break;
					state_tag_string = state_tag_string.Substring(Start_position, End_position - Start_position);
					tempList.Insert(0, datei[i]);
					(datei[i]) = (datei[i]).Trim().Remove(0);
				break;
				}
			}
			
			i = 0;//i is count for the whole stream.
			while(i < datei.Count())
			{
				if(datei[i].Contains("UMLCompositeState")) //this is the start of a state.  If the state is not at  the start of this tag, this will be not work right.
				{
					string datei_string; //will contain just the state name.
					// This extracts the identifier of the composite line. For text such as
					// "UMLCompositeState.5" name="A", the slice runs from the token to one
					// character before the last " name=". That drops the closing quote and yields
					// UMLCompositeState.5.
					datei_string = datei[i].Substring(datei[i].IndexOf("UMLCompositeState"), datei[i].LastIndexOf(" name=") -1 - datei[i].IndexOf("UMLCompositeState"));

					bool compostatecontained = state_tag_string.Contains(datei_string) ; 

					int result = state_tag_string.IndexOf(datei_string);
					if (result >= 0)
					{
						// One extra character is taken and cleaned of quotes so that partial
						// matches fail. UMLCompositeState.5 found inside UMLCompositeState.55
						// gives UMLCompositeState.55, which is not equal. A match followed by a
						// closing quote trims back to the identifier.
						string teststring  = state_tag_string.Substring(result, datei_string.Length	+ 1  ) ;  
												
						teststring = teststring.Trim();
						teststring = teststring.Replace("\"", "");

						if ( teststring == datei_string )
						{
							compostatecontained = true;
						}
						else
						{
							compostatecontained = false;
						}
						
					}
					
					// The moved line is inserted directly after the matching composite line. i is
					// advanced past it, so that line is not examined again.
					if(compostatecontained == true) // last line before the sub state
					{
						i++;
						datei.InsertRange(i, tempList);
						i++;
					}
				}
				
				// The scan ends at the last line or at the line before the first line containing
				// "Stereotype". Lines from there on are never matched.
				bool lastState = i + 1 >= datei.Count() || datei[i+1].Contains("Stereotype");

				if (lastState == true)
				{
					i = datei.Count();
				}
				else
				{
					i++;
				}
			}
			
			/*search the whole file*/
			i = datei.Count() -1;
			
			// Only lines after the last line containing "state" are checked. If one of them still
			// holds UMLCompositeState, the method calls itself on the same list, and because the
			// list is changed in place the returned reference is not needed.
			for(; i > 0; i--)
			{
				/*if the actual line contains only state go out else...*/
				if(datei[i].Contains("state"))
				{
					return datei;
				}
				else
				{
					if (datei[i].Contains("UMLCompositeState"))
						SetComposite(datei);
				}
			}
			
			return datei;
		}
        
		/*restruct the transition*/
        private static List<string> SetFunction(List<string> datei)
		{
			// Same scheme as SetComposite, using UMLTransition. id is taken from "extended" up to
			// two characters before the last "/>". The last UMLTransition line is moved into
			// tempList and blanked.
			int i = datei.Count() -1;
			List<string> tempList = new List<string>();
			string id = "";
			
			for(; i > 0; i--)
			{	
				/*if the actual line contains a transition deliver the last line before*/
				if(datei[i].Contains("UMLTransition"))
				{
					id = datei[i];
					int start = id.IndexOf("extended");
					int ende = id.LastIndexOf("/>");
					id = id.Substring(start, ende - 1 - start);
					tempList.Insert(0, datei[i]);
					(datei[i]) = (datei[i]).Trim().Remove(0);
					break;
				}
			}
			
			i = 0;
			
            for(; i < datei.Count(); i++)
			{	
				/*if the actual line contains a transition deliver the last line before*/
				if(datei[i].Contains("UMLTransition"))
				{					
					// id1 is the text after outgoing=" (ten characters) up to two characters
					// before "incoming". A line where "incoming" is missing or sits at the very
					// start ends the whole scan.
					int start = datei[i].IndexOf("outgoing=\"") + 10;
					int ende = datei[i].IndexOf("incoming") -2;
					if (ende <= 0 || start <= 0) break;
					string id1 = datei[i].Substring(start, ende - start);

					// When the id contains this outgoing value, the moved line is inserted after
					// it. The UMLTransition marker is removed from both lines, so neither is
					// matched again, even by the recursive calls below.
					if(id.Contains(id1))
					{
						datei.InsertRange(i + 1, tempList);
						datei[i] = datei[i].Replace("UMLTransition","");
						datei[i + 1] = datei[i + 1].Replace("UMLTransition","");
					}
				}
			}
			
			/*search the whole file*/
			i = datei.Count() -1;
			
			for(; i > 0; i--)
			{
				/*if the actual line contains only state go out else...*/
				if(datei[i].Contains("state"))
				{
					return datei;
				}
				else
				{
					if (datei[i].Contains("UMLTransition"))
						SetFunction(datei);
				}
			}
            return datei;
		}
		/* set function standard to the file*/
		public static List<string> Createdefault_fct(List<string> datei)
		{
			// First loop: each UML:Stereotype line gets one empty element per keyword it contains,
			// inserted right after it, and the stereotype line is then blanked. Every insert goes
			// to i + 1, so later keywords end up first. A name holding "stdcmd" also contains
			// "cmd" and yields <stdcmd /> followed by <cmd />.
			int i = 0;
			bool cmdflag = true;
			bool stdflag = true;
			bool respflag = true;
			bool resetflag = true;
			bool eventflag = true;
			bool abortflag = true;
			bool timerflag = true;
			bool allflag = true;

            while (i < datei.Count)
            {
                if (datei[i].Contains("UML:Stereotype"))
                {
                    if (datei[i].Contains("cmd"))
                    {
                        if (cmdflag == true)
                        {
                            cmdflag = false;
                            datei.Insert(i + 1, "<cmd />");
                        }
                    }

                    if (datei[i].Contains("stdcmd"))
                    {
                        if (stdflag == true)
                        {
                            stdflag = false;
                            datei.Insert(i + 1, "<stdcmd />");
                        }
                    }

                    if (datei[i].Contains("resp"))
                    {
                        if (respflag == true)
                        {
                            respflag = false;
                            datei.Insert(i + 1, "<resp />");
                        }
                    }

                    if (datei[i].Contains("reset"))
                    {
                        if (resetflag == true)
                        {
                            resetflag = false;
                            datei.Insert(i + 1, "<reset />");
                        }
                    }

                    if (datei[i].Contains("event"))
                    {
                        if (eventflag == true)
                        {
                            eventflag = false;
                            datei.Insert(i + 1, "<event />");
                        }
                    }

                    if (datei[i].Contains("abort"))
                    {
                        if (abortflag == true)
                        {
                            abortflag = false;
                            datei.Insert(i + 1, "<abort />");
                        }
                    }

                    if (datei[i].Contains("timer"))
                    {
                        if (timerflag == true)
                        {
                            timerflag = false;
                            datei.Insert(i + 1, "<timer />");
                        }
                    }

                    if (datei[i].Contains("all"))
                    {
                        if (allflag == true)
                        {
                            allflag = false;
                            datei.Insert(i + 1, "<all />");
                        }
                    }

                    // The stereotype line is blanked only when at least one keyword matched. Lines
                    // without a keyword stay for Linkstatetype.
                    if (cmdflag == false || stdflag == false || respflag == false
                       || resetflag == false || eventflag == false || abortflag == false || timerflag == false
                       || allflag == false)
                    {
                        datei[i] = datei[i].Trim().Remove(0);
                    }
                }
                // All flags are reset for every line, so they only stop a keyword from being
                // inserted twice for the same line. i + 1 then lands on an inserted element, which
                // holds no "UML:Stereotype" and is passed over.
                i++;
                cmdflag = true;
                stdflag = true;
                respflag = true;
                resetflag = true;
                eventflag = true;
                abortflag = true;
                timerflag = true;
                allflag = true;
            }

            i = 0;
            bool standardflag = true;
            int ende = 0;
            string defaultfct = "";

			// Second loop: keyword lines are joined into a single <default_fct> line. Its position
			// ende is the first keyword line of the run, and the collected lines are blanked as
			// they are read.
			for(; i < datei.Count; i++)
			{
				if(datei[i].Contains("cmd") || datei[i].Contains("stdcmd") || datei[i].Contains("reset")|| 
				   datei[i].Contains("event") || datei[i].Contains("abort") || 
				   datei[i].Contains("timer") || datei[i].Contains("resp") || datei[i].Contains("all"))
				{

                    if (standardflag == true)
                    {
                        defaultfct = "<default_fct>";
                        standardflag = false;
                        ende = i;
                    }
                    defaultfct = defaultfct + " " + datei[i];
					(datei[i]) = (datei[i]).Trim().Remove(0);
				}

                // An entry, active or exit line closes the run and writes the joined element over
                // the blanked line at ende, so the group sits where its first keyword was.
                if (datei[i].Contains("entry") || datei[i].Contains("active") || datei[i].Contains("exit"))
				{
					defaultfct = defaultfct + " </default_fct>";
					datei[ende] = defaultfct;
					standardflag = true;			

					for(; i < datei.Count; i++)
					{
						if(datei[i].Contains("cmd") || datei[i].Contains("stdcmd") || datei[i].Contains("reset")|| 
							datei[i].Contains("event") || datei[i].Contains("abort") || 
							datei[i].Contains("timer") || datei[i].Contains("resp") || datei[i].Contains("all"))
						{
							break;
						}
					}
					// The inner loop leaves i on the next keyword line, or on Count if there is
					// none. Stepping back one lets the outer i++ land on that keyword line.
					i--;
				}
			}
			return datei;
		}

        /* set callback to the file*/	
        public static List<string> Createcallbacks(List<string> datei)
        {
	        // Consecutive entry, active and exit lines are folded into one <callbacks> line at the
	        // first of them, each kind at most once per group. The group closes when the next line
	        // contains "state". For state A, entry, exit, entry, state B, the first entry line
	        // becomes <callbacks> <entry /> <exit /> </callbacks> and the other two are blanked.
	        int i = 0;
	        bool standardflag = true;
	        bool entryflag = true;
	        bool activeflag = true;
	        bool exitflag = true;
			int ende = 0;
            string callbacks = "";

            while (i < datei.Count)
            {
                if (datei[i].Contains("entry") || datei[i].Contains("active") || datei[i].Contains("exit"))
                {
                    if (standardflag == true && i > 0)
                    {
                        callbacks = "<callbacks>";
                        standardflag = false;
                        ende = i;
                    }

                    if (datei[i].Contains("entry"))
                    {
                        if (entryflag == true)
                        {
                            callbacks += " <entry />";
                            entryflag = false;
                        }
                    }

                    if (datei[i].Contains("active"))
                    {
                        if (activeflag == true)
                        {
                            callbacks += " <active />";
                            activeflag = false;
                        }
                    }

                    if (datei[i].Contains("exit"))
                    {
                        if (exitflag == true)
                        {
                            callbacks += " <exit />";
                            exitflag = false;
                        }
                    }

                    (datei[i]) = (datei[i]).Trim().Remove(0);

                    // Every processed callback line is blanked. It is only rewritten at position
                    // ende when its group closes.
                    if (datei[i + 1].Contains("state"))
                    {
                        callbacks = callbacks + " </callbacks>";
                        datei[ende] = callbacks;
                        standardflag = true;
                        entryflag = true;
                        activeflag = true;
                        exitflag = true;
                        ende = 0;
                    }
                }
                i++;

                if (i == datei.Count)
                {
                    break;
                }
            }
            return datei;
        }

        /* link state type to the file*/
        public static List<string> Linkstatetype(List<string> datei)
        {
	        // Works through the stereotype lines that Createdefault_fct did not consume. For the
	        // first "<UML:Stereotype" line, the text from its last "name" up to "extendedElement"
	        // is appended to the nearest earlier line containing "<state", and the stereotype line
	        // is blanked.
	        int i = 0;
	        string stereotype = "";
	        int start;
	        int ende;

			for(; i < datei.Count; i++)
			{
				if(datei[i].Contains("<UML:Stereotype"))
				{
					start = datei[i].LastIndexOf("name");
					ende = datei[i].IndexOf("extendedElement");
					stereotype = datei[i].Substring(start, ende - start);					
					(datei[i]) = (datei[i]).Trim().Remove(0);
					i--;
					break;
				}

				if(i == datei.Count)
				{
					return datei;
				}																
			}
			// Without a stereotype line, i leaves the first loop equal to Count. The check below
			// then exits at once and nothing is appended.
			for(; i >= 0; i--)
			{
	        	if(i == datei.Count)
					break;
				if(datei[i].Contains("<state"))
				{
					datei[i] = datei[i] + stereotype;
					break;
				}				
			}
			i = 0;
			// Each recursive call handles the first stereotype line still left, so the recursion
			// goes as deep as there are such lines.
			for(; i < datei.Count; i++)
			{
				if(datei[i].Contains("<UML:Stereotype"))
				{
					Linkstatetype(datei);
				}
			}
			return datei;
		}
		
		/* switch callback and function to the file*/
        public static List<string> Switchcallbacksfunction(List<string> datei)
        {        
	        // For each default_fct line, the first later line containing "callbacks" is found,
	        // placed at i, and the default_fct text is written to i + 1. When the callbacks line
	        // directly follows, this swaps the two lines. i++ skips the line just written.
	        int i = 0;
	        int k = 0;
			string temp;
			string changestate = "";
			
			for(; i < datei.Count -1; i++)
			{
				if(datei[i].Contains("default_fct"))
				{
					temp = datei[i];
					(datei[i]) = (datei[i]).Trim().Remove(0);
					k = i;

					for(;k < datei.Count -1; k++)
					{
						if(datei[k].Contains("callbacks"))
						{
							changestate = datei[k];
							break;
						}						
					}
					datei[i] = changestate;
					datei[i + 1] = temp;
					i++;
				}
			}
			return datei;
		}
		
		/* setting structur to the xml file */
		public static List<string> SetStructur(List<string> datei)
		{
			// Nests states by adding </state> closing tags. The offsets used here, such as i + 3,
			// depend on ReReadData having removed blank lines beforehand.
			int i = 0;
			int k = 0;
			int l = 0;
			string endtag = "</state>";
			string id ="";
			string id1 ="";
			int start1 = 0;
			int ende1 = 0;
			int m = 0;
			int count = 0;

			// At the first composite line, one </state> is appended to the end of the list and
			// line i + 3 is blanked. Setting i to Count ends the loop.
			while(i < datei.Count - 1)
			{	
				if(datei[i].Contains("UMLCompositeState"))
				{
					datei.Insert(datei.Count(), endtag);
					(datei[i + 3]) = (datei[i + 3]).Trim().Remove(0);
                    i = datei.Count;
				}
                else
                {
                    i++;
                }
			}

			// The scan starts at index 3, so composite lines among the first three entries are not
			// handled here.
			i = 3;
			for(; i < datei.Count - 1; i++)
			{	
				if(datei[i].Contains("UMLCompositeState"))
				{
					// id is the text between six characters past "state" and the word "name". It
					// is later compared as a plain string with the text after container= in other
					// composite lines.
					start1 = datei[i].IndexOf("state") + 6;	
					ende1 = datei[i].IndexOf("name");	
					id = datei[i].Substring(start1, ende1 - start1);	
					k = i + 3;
		
					// Counts how many lines in a row after k hold </state>. Those lines and line i
					// + 3 are blanked, and count remembers how many extra closing tags to insert
					// again at the new place.
					for(; datei[k + 1].Contains("</state>"); k++)
					{
						m++;

						if((k + 2) == datei.Count)
						{
							break;
						}
					}
					
					count = m; 
					(datei[i + 3]) = (datei[i + 3]).Trim().Remove(0);

					for(;m > 0;m--)
					{
						(datei[i + 3 + m]) = (datei[i + 3 + m]).Trim().Remove(0);
					}
					
					l = i + 1;

					while(l < datei.Count - 1)
					{
						if(datei[l].Contains("UMLCompositeState"))
						{
							start1 = datei[l].IndexOf("container") + 10;
							ende1 = datei[l].IndexOf("outgoing");
							id1 = datei[l].Substring(start1, ende1 - start1);
														
							if(id == id1)
							{
								int lastgood = l;

								// GetSecondID returns the index of the last composite line whose
								// container equals id. The closing tags are inserted four lines
								// after it: one tag plus count more, all identical, so their order
								// does not matter.
								l = GetSecondID(l, datei, id, lastgood );

								datei.Insert(l + 4, endtag);

								for(;count > 0; count--)
								{	
									datei.Insert(l + 4, endtag);
								}

								break;
							}																
						}
						l++;

						// If no composite line with a matching container is found before the last
						// index, the closing tags go right after this composite's header block at
						// i + 3. l is then moved to the end to leave the loop.
						if(l == (datei.Count - 1))
						{
							datei.Insert(i + 3, endtag);

							for(;count > 0; count--)
							{	
								datei.Insert(i + 4, endtag);
							}
							l = datei.Count - 1;
						}

					}
				}
			}
			return datei;
		}

		/// <summary>
		/// Scans from y for composite lines whose container equals firstid. Each match is recorded
		/// and the search goes on from the next line by recursion, so matches at 5 and 9 return 9.
		/// With no match, lastgood is returned unchanged.
		/// </summary>
		private static int GetSecondID(int y, List<string> datei, string firstid, int lastgood)
		{
			string secondid = "";
			int start = 0;
			int ende = 0;

			for(; y < datei.Count - 1; y++)
			{
				if(datei[y].Contains("UMLCompositeState"))
				{
					start = datei[y].IndexOf("container") + 10;
					ende = datei[y].IndexOf("outgoing");
					secondid = datei[y].Substring(start, ende - start);
										
					if(firstid == secondid)
					{
						lastgood = y;
						return GetSecondID(y + 1, datei, firstid, lastgood);
					}
				}

			}
			return lastgood;
		}
        /// <summary>
        /// Reads every line with no filtering. Paired with WriteData, this drops blanked entries
        /// from the list.
        /// </summary>
        private static List<string> ReReadData(string fileName)
        {
            List<string> list = new List<string>();
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
            {
                using (StreamReader streamReader = new StreamReader(fileStream))
                {
                    while (!streamReader.EndOfStream)
                    {
                        string line = streamReader.ReadLine();
						list.Add(line);
                    }
                }
            }

            return list;
        }
        /* add header to the file */
		public static List<string> AddHeader(List<string> datei)
		{	
			// Each composite line is replaced by a start tag built from its name. The text runs
			// from just past name= up to seven characters before "container".
			for(int i = 0; i < datei.Count; i++)
			{	
				if(datei[i].Contains("UMLCompositeState"))
				{							
					string header = "<state name=";
					string part = "";
					int start = 0, ende = 0;
					start = datei[i].IndexOf("name") + 5;
					ende  = datei[i].IndexOf("container") -  7;
					part = datei[i].Substring(start, ende - start);
					header += part;


					if(datei[i].Contains("\"Initial\""))
					{
						// The seven characters after the last name=" are taken. For name="Initial"
						// this gives Initial, and for name="Dynamic" it gives Dynamic, so the tag
						// gets Initial="True" or Dynamic="True".
						start = datei[i].LastIndexOf("name") + 6;
						ende  = datei[i].LastIndexOf("name") + 13;
						part  = datei[i].Substring(start, ende - start);
						header = header + " " + part + "=\"True\"";
					}
					if (datei[i].Contains("Dynamic"))
					{
						start = datei[i].LastIndexOf("name") + 6;
						ende = datei[i].LastIndexOf("name") + 13;
						part  = datei[i].Substring(start, ende - start);
						header = header + " " + part + "=\"True\"";
					}

					(datei[i]) = (datei[i]).Trim().Remove(0);
					header += ">";

					(datei[i]) = header;
				}
			}
			return datei;
		}
		
		/* find existing XMI anf XML files */
		private static Dictionary<string, string> FindXmiAndXmlFilesFromFolder(string folderName)
		{
			// Any file whose name contains ".xmi" or ".xml" counts. Dictionary.Add throws on a
			// second file of the same kind, and Main reads both keys directly.
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string xmi = string.Empty;
			string[] files = Directory.GetFiles(folderName);

			foreach (string fileName in files)
			{
				if (fileName.Contains(".xmi"))
				{
					dictionary.Add("xmi", fileName);
					xmi = fileName;
				}
				
				if (fileName.Contains(".xml"))
				{  
					dictionary.Add("xml", fileName);
				}
			}
			
			bool existingXml = false;
			
			foreach (KeyValuePair<string, string> entry in dictionary)
			{
				if (entry.Key.Contains("xml"))
				{
					existingXml = true;
				}
			}
			
			// The XML name is the XMI path with .xmi replaced by .xml, and it is used only when
			// the folder has no XML file.
			string xml = xmi.Replace(".xmi", ".xml");

            if (existingXml == false)
            {
                // File.Create makes an empty file and the using block closes it at once, so
                // ReadOld and WriteData can open it afterwards.
                using (File.Create(xml))
                {
                    dictionary.Add("xml", xml);
                }
            }
            return dictionary;
		}

        /*Funktion für die CheckOld-Umfunktionierung*/
        private static List<string> ReadOld(string fileName)
        {
	        // Keeps the state start tags and the hsm_service line from the XML as it was before
	        // this run. Returns an empty list when that file was just created.
	        List<string> list = new List<string>();
	        using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
	        {
		        using (StreamReader streamReader = new StreamReader(fileStream))
		        {
			        while (!streamReader.EndOfStream)
			        {
				        string line = streamReader.ReadLine();
				        if (line.Contains("<state "))
				        {
					        list.Add(line);
				        }
				        if (line.Contains("<hsm_service "))
				        {
					        list.Add(line);
				        }
			        }
		        }
	        }
	        return list;
        }
        
        /*Funktion für die CheckOld-Umfunktionierung*/
        public static List<string> CheckOld(List<string> datei, List<string> old)
        {
	        // For each old line whose name starts with "!", the quoted name is cut out. Lines
	        // carrying a path attribute are first cut before "path" and at the last space. Every
	        // line of the new output containing the name without "!" then gets the prefixed form.
	        int i = 0;
	        int j = 0;

			for(; i < old.Count; i++)
			{
				if(old[i].Contains("name=\"!"))
				{
					string temp;
					string temp2;
					int start = old[i].IndexOf("name=\"!");
					int ende;
					if(old[i].Contains("path"))
					{
						ende = old[i].IndexOf("path");	
						temp = old[i].Substring(start, ende - start);
						temp = temp.Substring(0, temp.LastIndexOf(" "));
					}
					else
					{
						ende = old[i].IndexOf(">");
						temp = old[i].Substring(start, ende - start);
					}

					// For name="!Foo", the text between the quotes becomes !Foo and temp2 becomes
					// Foo. The slice reaches the last quote in temp, so this assumes the name is
					// the only quoted value left in it.
					start = temp.IndexOf("\"");
					ende = temp.LastIndexOf("\"");
					temp = temp.Substring(start + 1, ende - start);
					temp = temp.Substring(0, temp.Length - 1);
					temp2 = temp.Substring(1, temp.Length - 1);							
					// Replace changes every occurrence of temp2 in a line, not only the name
					// attribute, and j is reset so that each old name scans the whole list.
					for(;j < datei.Count; j++)
					{
						if(datei[j].Contains(temp2))
						{
							datei[j] = datei[j].Replace(temp2, temp);                                
						}
					}
					j = 0;
				}
			}
			return datei;
        } 
	}
}
