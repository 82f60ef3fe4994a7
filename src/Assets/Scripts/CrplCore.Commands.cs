/*
 * Runs one game update of a unit's compiled stack-machine script. ProcessCommands first picks
 * where to start: the saved resume position, or the first statement of the AWAKE, DESTROYED,
 * GAMELOADED, message-callback or user-cancel function found through funcTable. It then ticks the
 * timers and the head of the movement queue, and unless a DELAY is still counting down, it
 * dispatches statements from currentCommandIndex through one large switch. Statements pass values
 * on the operand stack, keep named variables in heap, track calls and loops on callStack,
 * whileStack and loopStack, and read or change shared state through GameSpace.instance. A run ends
 * at the last command or after MAX_COMMANDS statements, or pauses at a DELAY, and units created
 * during the run are updated before the call returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class CrplCore
{
    /// <summary>
    /// Each of start, final and gameLoaded sends currentCommandIndex to the first statement of the
    /// matching function (AWAKE, DESTROYED, GAMELOADED). If the script has no such function, the
    /// call returns at once. So the start call of a script without AWAKE ticks neither its timers
    /// nor its moves. Only the statement loop uses the delay gate; the redirects, timers and
    /// movement step run on every call that gets past the early returns.
    /// </summary>
    private void ProcessCommands(bool start, bool final, bool gameLoaded, bool paused = false)
    {
        // Unless operateWhilePaused is set (OPERATEWHILEPAUSED with exactly 1 sets it), a paused
        // game stops the script here. Its timers, queued moves and pending delay all freeze with
        // it.
        if (paused && !this.operateWhilePaused)
        {
            return;
        }
        // bypassDelay marks a run entered through AWAKE or GAMELOADED. Such a run ignores a
        // pending DELAY and does not stop on a new one. At its end it restores the saved resume
        // index instead of restarting at 0.
        this.bypassDelay = false;
        if (start)
        {
            // funcTable maps a function name to the index of its FUNC statement. The +1 skips that
            // marker, because executing FUNC ends the current function (see the FUNC case), so
            // starting on it would end the run at once.
            if (this.funcTable.ContainsKey("AWAKE"))
            {
                this.bypassDelay = true;
                // The interrupted position is saved in bypassDelaycci. When AWAKE runs off its
                // end, the main script then resumes where it was rather than at index 0.
                this.bypassDelaycci = this.currentCommandIndex;
                this.currentCommandIndex = this.funcTable["AWAKE"] + 1;
            }
            else
            {
                return;
            }
        }
        if (final)
        {
            if (this.funcTable.ContainsKey("DESTROYED"))
            {
                // DESTROYED runs with any pending delay cancelled but without bypassDelay. A DELAY
                // inside it therefore stops the run, and when it finishes the index goes back to 0
                // instead of to a saved position.
                this.currentDelayCount = 0;
                this.delay = 0;
                this.currentCommandIndex = this.funcTable["DESTROYED"] + 1;
            }
            else
            {
                return;
            }
        }
        if (gameLoaded)
        {
            if (this.funcTable.ContainsKey("GAMELOADED"))
            {
                this.bypassDelay = true;
                this.bypassDelaycci = this.currentCommandIndex;
                this.currentCommandIndex = this.funcTable["GAMELOADED"] + 1;
            }
            else
            {
                return;
            }
        }
        // infoMessageResult stays at -1 until the message dialog reports a choice. The choice is
        // pushed as the callback's single argument and the field is reset, so each choice reaches
        // the callback once. A script without SHOWMESSAGEDIALOGCALLBACK leaves the result pending,
        // because the reset sits inside this branch.
        if (this.infoMessageResult != -1 && this.funcTable.ContainsKey("SHOWMESSAGEDIALOGCALLBACK"))
        {
            this.currentCommandIndex = this.funcTable["SHOWMESSAGEDIALOGCALLBACK"] + 1;
            this.stack.Push(new CrplCore.Data(this.infoMessageResult));
            this.infoMessageResult = -1;
        }
        // Unlike the dialog callback, the userCancelAction flag is not cleared here. Each call
        // that still sees the flag set re-enters USERCANCELACTION from its first statement.
        if (GameSpace.instance.userCancelAction && this.funcTable.ContainsKey("USERCANCELACTION"))
        {
            this.currentCommandIndex = this.funcTable["USERCANCELACTION"] + 1;
        }
        // Timers count down once per call, before any statement runs and even while a DELAY is
        // pending, and stop at zero. Example: SETTIMER0 with 30 reads back as 30 for the rest of
        // that run, 29 on the next call, and 0 on the thirtieth call after it.
        for (int i = 0; i < this.timers.Length; i++)
        {
            if (this.timers[i] > 0)
            {
                this.timers[i]--;
            }
        }
        // Only the head of movementQueue advances, one step per call, whether or not the script is
        // delayed. Later entries wait until the head is removed by arrival, ABORTMOVE or
        // CLEARQUEUEDMOVES.
        if (this.movementQueue.Count > 0)
        {
            CrplCore.Movement movement = this.movementQueue.First.Value;
            // A suspended head, set by SUSPENDMOVE, uses up one count per call instead of moving.
            // The changed value is written back by replacing the head node, so the next call sees
            // the lowered count.
            if (movement.suspendCount > 0)
            {
                movement.suspendCount--;
                this.movementQueue.RemoveFirst();
                this.movementQueue.AddFirst(movement);
            }
            else
            {
                // Targets are stored as game-space cells and converted to world units on every
                // step. dx, dy, distance and speed are therefore all in world units.
                float dx = GameSpace.instance.GetWorldX(movement.targetGSX) - this.baseUnit.coordX;
                float dy = GameSpace.instance.GetWorldY(movement.targetGSY) - this.baseUnit.coordY;
                float distance = Mathf.Sqrt(dx * dx + dy * dy);
                // Example: moving from world x 0 toward a target at 10 with speed 4, the unit goes
                // to 4, then 8. At distance 2 (not more than 4) it snaps exactly onto the target
                // and the move is dequeued, so it never overshoots. A zero distance with a
                // non-negative speed also takes this branch, so the division below does not see
                // it.
                if (distance <= movement.speed)
                {
                    this.baseUnit.coords = new Vector3(GameSpace.instance.GetWorldX(movement.targetGSX), GameSpace.instance.GetWorldY(movement.targetGSY), this.baseUnit.coordZ);
                    this.movementQueue.RemoveFirst();
                }
                else
                {
                    // Moves exactly speed along the unit vector (dx, dy) / distance and keeps the
                    // current z.
                    this.baseUnit.coords = new Vector3(this.baseUnit.coordX + dx / distance * movement.speed, this.baseUnit.coordY + dy / distance * movement.speed, this.baseUnit.coordZ);
                }
            }
        }
        // Delay gate: while the count is below delay, the call only counts and runs no statements.
        // Example: DELAY 3 ends a run. The next three calls raise the count to 1, 2 and 3. The
        // fourth call finds 3 < 3 false and resumes at the statement after DELAY.
        if (!this.bypassDelay && this.currentDelayCount < this.delay)
        {
            this.currentDelayCount++;
        }
        else
        {
            // The delay is used up, so both values are zeroed and the next DELAY starts from
            // scratch. A bypass run skips this step and leaves the main script's delay state as it
            // was.
            if (!this.bypassDelay && this.delay > 0)
            {
                this.delay = 0;
                this.currentDelayCount = 0;
            }
            // A resume position past the last command is wrapped to 0, so the indexer below stays
            // in range.
            if (this.currentCommandIndex >= this.commands.Count)
            {
                this.currentCommandIndex = 0;
            }
            // executedCount limits one call to MAX_COMMANDS statements. An empty command list runs
            // nothing, because the loop condition also tests Count.
            int executedCount = 0;
            while (this.commands.Count > 0 && executedCount < MAX_COMMANDS)
            {
                executedCount++;
                // Branches that jump usually set currentCommandIndex to the target's own index.
                // They rely on the increment after the switch to land on the statement after that
                // target.
                CrplCore.Command command = this.commands[this.currentCommandIndex];
                switch (command.statement)
                {
                    // Inside a called function, EOS returns to the caller's CALL, and the
                    // increment then steps past it. With an empty call stack it changes nothing
                    // and execution continues.
                    case CrplCore.STATEMENT.EOS:
                        if (this.callStack.Count != 0)
                        {
                            this.currentCommandIndex = this.callStack.Pop();
                        }
                        break;
                    // PUSH pushes the literal compiled into the command; all other operands come
                    // from the stack or from named variables.
                    case CrplCore.STATEMENT.PUSH:
                        this.stack.Push(command.data);
                        break;
                    // REFREAD takes the variable name from the stack at run time instead of from
                    // the command. An unknown name reads as int 0, as with READ.
                    case CrplCore.STATEMENT.REFREAD:
                        {
                            string varName = this.GetStringFromStack();
                            if (this.heap.ContainsKey(varName))
                            {
                                this.stack.Push(this.heap[varName]);
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REFWRITE:
                        {
                            // REFWRITE needs the name on top and the value beneath it. With fewer
                            // than two items nothing is popped and no variable is written. An
                            // existing value under that name is replaced.
                            if (this.stack.Count > 1)
                            {
                                string varName = this.GetStringFromStack();
                                this.heap[varName] = this.stack.Pop();
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REFEXISTS:
                        // REFEXISTS pushes 1 when the name popped from the stack is currently a
                        // variable of this script, otherwise 0.
                        this.stack.Push(new CrplCore.Data(this.heap.ContainsKey(this.GetStringFromStack()) ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.REFDELETE:
                        this.heap.Remove(this.GetStringFromStack());
                        break;
                    case CrplCore.STATEMENT.READ:
                        {
                            // READ and WRITE use the variable name compiled into the command. A
                            // name never written reads as int 0, so only EXISTS can tell an unset
                            // variable from a stored 0.
                            string varName = command.data.GetString();
                            if (this.heap.ContainsKey(varName))
                            {
                                this.stack.Push(this.heap[varName]);
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.WRITE:
                        {
                            // WRITE pops the value only from a non-empty stack. On an empty stack
                            // the variable keeps its old value.
                            if (this.stack.Count > 0)
                            {
                                string varName = command.data.GetString();
                                this.heap[varName] = this.stack.Pop();
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.EXISTS:
                        this.stack.Push(new CrplCore.Data(this.heap.ContainsKey(command.data.GetString()) ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.DELETE:
                        this.heap.Remove(command.data.GetString());
                        break;
                    case CrplCore.STATEMENT.CLEARLOCALS:
                        // CLEARLOCALS drops every variable of this script at once, names marked by
                        // NOTPERSIST included.
                        this.heap.Clear();
                        break;
                    case CrplCore.STATEMENT.NOTPERSIST:
                        {
                            // The popped name is only recorded in notPersist here; nothing in this
                            // method reads that set.
                            string varName = this.GetStringFromStack();
                            this.notPersist.Add(varName);
                            break;
                        }
                    case CrplCore.STATEMENT.PERSISTCORE:
                        {
                            // PERSISTCORE takes the flag from the top and the unit uid beneath it.
                            // A flag of 0 sets doNotPersist and any other value clears it. An
                            // unknown uid is ignored after both values are popped.
                            int persist = this.GetIntFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.doNotPersist = (persist == 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.IF:
                        // IF pops its condition. On 0 it jumps to the index stored in the command,
                        // and the increment then enters the statement after that target. Any
                        // non-zero value falls into the then-branch.
                        if (this.GetIntFromStack() == 0)
                        {
                            this.currentCommandIndex = command.data.GetInt();
                        }
                        break;
                    case CrplCore.STATEMENT.ELSE:
                        // ELSE jumps unconditionally to its stored index, which skips the
                        // else-branch after a then-branch finishes. A false IF that targets this
                        // ELSE lands one past it and so never runs it.
                        this.currentCommandIndex = command.data.GetInt();
                        break;
                    case CrplCore.STATEMENT.ENDIF:
                        break;
                    case CrplCore.STATEMENT.WHILE:
                        // WHILE saves its own index. ENDWHILE jumps back to that index, and the
                        // increment re-enters the condition code that follows WHILE.
                        this.whileStack.Push(new CrplCore.Data(this.currentCommandIndex));
                        break;
                    case CrplCore.STATEMENT.REPEAT:
                        // REPEAT pops the loop condition. On 0 it drops the WHILE frame and jumps
                        // to its stored index, so the increment leaves the loop. Any non-zero
                        // value runs the body.
                        if (this.GetIntFromStack() == 0)
                        {
                            this.whileStack.Pop();
                            this.currentCommandIndex = command.data.GetInt();
                        }
                        else
                        {
                        }
                        break;
                    case CrplCore.STATEMENT.ENDWHILE:
                        {
                            // Peek, not pop: the frame stays while the loop is live. Only REPEAT,
                            // BREAK or RETURN pop it, or the stack clear at the end of a run.
                            CrplCore.Data whileIndex = this.whileStack.Peek();
                            this.currentCommandIndex = whileIndex.GetInt();
                            break;
                        }
                    case CrplCore.STATEMENT.BREAK:
                        // BREAK jumps to its stored index. If that index holds an ENDWHILE or a
                        // LOOP, it drops that loop's frame: one whileStack entry, or the three
                        // loopStack entries of a DO frame. This keeps the stacks balanced, and the
                        // increment then steps past the loop end.
                        this.currentCommandIndex = command.data.GetInt();
                        if (this.currentCommandIndex < this.commands.Count)
                        {
                            if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.ENDWHILE)
                            {
                                this.whileStack.Pop();
                            }
                            else if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.LOOP)
                            {
                                this.loopStack.Pop();
                                this.loopStack.Pop();
                                this.loopStack.Pop();
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.DO:
                        {
                            // DO pops the start from the top and the limit beneath it, so scripts
                            // push the limit first. If start >= limit, the body is skipped through
                            // the stored index. Otherwise a three-entry frame is pushed: DO's own
                            // index, the limit, and the current index on top.
                            int startValue = this.GetIntFromStack();
                            int limit = this.GetIntFromStack();
                            if (startValue >= limit)
                            {
                                this.currentCommandIndex = command.data.GetInt();
                            }
                            else
                            {
                                this.loopStack.Push(new CrplCore.Data(this.currentCommandIndex));
                                this.loopStack.Push(new CrplCore.Data(limit));
                                this.loopStack.Push(new CrplCore.Data(startValue));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.LOOP:
                        {
                            // LOOP pops the frame and adds 1 to the index. While the result stays
                            // below the limit, it pushes the frame back and jumps to the DO index,
                            // so the increment starts the body again. Example: limit 3, start 0
                            // runs the body with index 0, 1 and 2. At the third LOOP, 2 + 1 >= 3,
                            // the frame stays off the stack and execution continues after LOOP.
                            CrplCore.Data index = this.loopStack.Pop();
                            CrplCore.Data limit = this.loopStack.Pop();
                            CrplCore.Data doIndex = this.loopStack.Pop();
                            if (index.GetInt() + 1 >= limit.GetInt())
                            {
                            }
                            else
                            {
                                this.loopStack.Push(doIndex);
                                this.loopStack.Push(limit);
                                this.loopStack.Push(new CrplCore.Data(index.GetInt() + 1));
                                this.currentCommandIndex = doIndex.GetInt();
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.I:
                        this.stack.Push(this.loopStack.Peek());
                        break;
                    case CrplCore.STATEMENT.J:
                        {
                            // J lifts the innermost three-entry frame off and copies the next
                            // frame's index, which is now on top. It then restores the inner frame
                            // in its original order.
                            CrplCore.Data innerIndex = this.loopStack.Pop();
                            CrplCore.Data innerLimit = this.loopStack.Pop();
                            CrplCore.Data innerDoIndex = this.loopStack.Pop();
                            this.stack.Push(this.loopStack.Peek());
                            this.loopStack.Push(innerDoIndex);
                            this.loopStack.Push(innerLimit);
                            this.loopStack.Push(innerIndex);
                            break;
                        }
                    case CrplCore.STATEMENT.K:
                        {
                            // K does the same across two frames to read the third-innermost index.
                            // The six lifted entries go back in their original order.
                            CrplCore.Data innerIndex = this.loopStack.Pop();
                            CrplCore.Data innerLimit = this.loopStack.Pop();
                            CrplCore.Data innerDoIndex = this.loopStack.Pop();
                            CrplCore.Data middleIndex = this.loopStack.Pop();
                            CrplCore.Data middleLimit = this.loopStack.Pop();
                            CrplCore.Data middleDoIndex = this.loopStack.Pop();
                            this.stack.Push(this.loopStack.Peek());
                            this.loopStack.Push(middleDoIndex);
                            this.loopStack.Push(middleLimit);
                            this.loopStack.Push(middleIndex);
                            this.loopStack.Push(innerDoIndex);
                            this.loopStack.Push(innerLimit);
                            this.loopStack.Push(innerIndex);
                            break;
                        }
                    case CrplCore.STATEMENT.ONCE:
                        // onceArray holds one counter per command index. The first execution of a
                        // ONCE raises its counter to 1 and runs the block. Later executions jump
                        // to the stored index. When onceArray is null, the block is skipped every
                        // time.
                        if (this.onceArray != null && this.onceArray[this.currentCommandIndex] == 0)
                        {
                            this.onceArray[this.currentCommandIndex]++;
                        }
                        else
                        {
                            this.currentCommandIndex = command.data.GetInt();
                        }
                        break;
                    case CrplCore.STATEMENT.ENDONCE:
                        break;
                    case CrplCore.STATEMENT.INVOCATIONCOUNT:
                        // invocationCount is pushed as it stands; this method never changes it.
                        this.stack.Push(new CrplCore.Data(this.invocationCount));
                        break;
                    case CrplCore.STATEMENT.DUP:
                        // The stack-shuffling statements check the depth they need. When the stack
                        // is too shallow they leave it unchanged instead of pushing defaults.
                        if (this.stack.Count > 0)
                        {
                            // DUP pushes the same Data again. For a list value, both entries then
                            // refer to the same List object, so changes made through one show
                            // through the other.
                            this.stack.Push(this.stack.Peek());
                        }
                        break;
                    case CrplCore.STATEMENT.DUP2:
                        if (this.stack.Count > 1)
                        {
                            // DUP2 copies the top pair in order: a b becomes a b a b.
                            CrplCore.Data top = this.stack.Pop();
                            CrplCore.Data second = this.stack.Pop();
                            this.stack.Push(second);
                            this.stack.Push(top);
                            this.stack.Push(second);
                            this.stack.Push(top);
                        }
                        break;
                    case CrplCore.STATEMENT.SWAP:
                        if (this.stack.Count > 1)
                        {
                            // SWAP exchanges the top two items: a b becomes b a.
                            CrplCore.Data top = this.stack.Pop();
                            CrplCore.Data second = this.stack.Pop();
                            this.stack.Push(top);
                            this.stack.Push(second);
                        }
                        break;
                    case CrplCore.STATEMENT.POP:
                        if (this.stack.Count > 0)
                        {
                            this.stack.Pop();
                        }
                        break;
                    case CrplCore.STATEMENT.CLEARSTACK:
                        this.stack.Clear();
                        break;
                    case CrplCore.STATEMENT.STACKSIZE:
                        // STACKSIZE counts before pushing, so an empty stack pushes 0 and is left
                        // holding one item.
                        this.stack.Push(new CrplCore.Data(this.stack.Count));
                        break;
                    case CrplCore.STATEMENT.ASINT:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            // ASINT and ASFLOAT re-wrap the popped value through GetInt or
                            // GetFloat, so the conversion rules are those of Data. Both do nothing
                            // on an empty stack.
                            int intValue = value.GetInt();
                            this.stack.Push(new CrplCore.Data(intValue));
                        }
                        break;
                    case CrplCore.STATEMENT.ASFLOAT:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            float floatValue = value.GetFloat();
                            this.stack.Push(new CrplCore.Data(floatValue));
                        }
                        break;
                    case CrplCore.STATEMENT.GT:
                        // Comparisons and arithmetic go to Compare and Math, and the statement
                        // passed in selects the operation; operand order and type rules live
                        // there.
                        this.Compare(CrplCore.STATEMENT.GT);
                        break;
                    case CrplCore.STATEMENT.GTE:
                        this.Compare(CrplCore.STATEMENT.GTE);
                        break;
                    case CrplCore.STATEMENT.LT:
                        this.Compare(CrplCore.STATEMENT.LT);
                        break;
                    case CrplCore.STATEMENT.LTE:
                        this.Compare(CrplCore.STATEMENT.LTE);
                        break;
                    case CrplCore.STATEMENT.EQ:
                        this.Compare(CrplCore.STATEMENT.EQ);
                        break;
                    case CrplCore.STATEMENT.NEQ:
                        this.Compare(CrplCore.STATEMENT.NEQ);
                        break;
                    case CrplCore.STATEMENT.ADD:
                        this.Math(CrplCore.STATEMENT.ADD);
                        break;
                    case CrplCore.STATEMENT.SUB:
                        this.Math(CrplCore.STATEMENT.SUB);
                        break;
                    case CrplCore.STATEMENT.MUL:
                        this.Math(CrplCore.STATEMENT.MUL);
                        break;
                    case CrplCore.STATEMENT.DIV:
                        this.Math(CrplCore.STATEMENT.DIV);
                        break;
                    case CrplCore.STATEMENT.MOD:
                        this.Math(CrplCore.STATEMENT.MOD);
                        break;
                    case CrplCore.STATEMENT.ABS:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            // ABS and NEG keep the type: floats stay float and ints stay int. Any
                            // other type is pushed back unchanged.
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                this.stack.Push(new CrplCore.Data(Mathf.Abs(value.GetFloat())));
                            }
                            else if (value.GetType() == CrplCore.Data.TYPE.INT)
                            {
                                int intValue = value.GetInt();
                                if (intValue < 0)
                                {
                                    intValue = -intValue;
                                }
                                this.stack.Push(new CrplCore.Data(intValue));
                            }
                            else
                            {
                                this.stack.Push(value);
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.ROUND:
                        if (this.stack.Count > 1)
                        {
                            // ROUND needs two items: the digit count on top and the value beneath
                            // it. Negative counts become 0. System.Math.Round rounds halves to the
                            // even neighbour by default, so 2.5 with 0 digits gives 2 and 3.5
                            // gives 4. The result is always pushed as a float.
                            int digits = this.GetIntFromStack();
                            if (digits < 0)
                            {
                                digits = 0;
                            }
                            float value = this.GetFloatFromStack();
                            float rounded = (float)System.Math.Round((double)value, digits);
                            this.stack.Push(new CrplCore.Data(rounded));
                        }
                        break;
                    case CrplCore.STATEMENT.NEG:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                this.stack.Push(new CrplCore.Data(-value.GetFloat()));
                            }
                            else if (value.GetType() == CrplCore.Data.TYPE.INT)
                            {
                                int intValue = value.GetInt();
                                this.stack.Push(new CrplCore.Data(-intValue));
                            }
                            else
                            {
                                this.stack.Push(value);
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.SIN:
                        // The trigonometric statements work in radians, the same unit
                        // SETIMAGEROTATION, GETIMAGEROTATION and SHORTESTANGLE use for scripts.
                        this.stack.Push(new CrplCore.Data(Mathf.Sin(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.COS:
                        this.stack.Push(new CrplCore.Data(Mathf.Cos(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.TAN:
                        this.stack.Push(new CrplCore.Data(Mathf.Tan(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ASIN:
                        this.stack.Push(new CrplCore.Data(Mathf.Asin(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ACOS:
                        this.stack.Push(new CrplCore.Data(Mathf.Acos(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ATAN:
                        this.stack.Push(new CrplCore.Data(Mathf.Atan(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ATAN2:
                        {
                            // ATAN2 pops x first, so scripts push y then x. The result is
                            // Mathf.Atan2(y, x) in radians; for example, 1 1 gives about 0.785.
                            float x = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Atan2(y, x)));
                            break;
                        }
                    case CrplCore.STATEMENT.PI:
                        // PI and E push single-precision float constants, not doubles.
                        this.stack.Push(new CrplCore.Data(3.14159274f));
                        break;
                    case CrplCore.STATEMENT.E:
                        this.stack.Push(new CrplCore.Data(2.71828175f));
                        break;
                    case CrplCore.STATEMENT.POW:
                        {
                            // POW pops the exponent from the top, so 2 3 POW gives 8.
                            float exponent = this.GetFloatFromStack();
                            float value = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Pow(value, exponent)));
                            break;
                        }
                    case CrplCore.STATEMENT.SQRT:
                        this.stack.Push(new CrplCore.Data(Mathf.Sqrt(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.LOG:
                        {
                            // LOG pops the base from the top, so 8 2 LOG gives 3. LN and LOG10
                            // take a single operand.
                            float logBase = this.GetFloatFromStack();
                            float value = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Log(value, logBase)));
                            break;
                        }
                    case CrplCore.STATEMENT.LN:
                        this.stack.Push(new CrplCore.Data(Mathf.Log(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.LOG10:
                        this.stack.Push(new CrplCore.Data(Mathf.Log10(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.MIN:
                        {
                            // MIN and MAX read both operands as floats, so two ints produce a
                            // float result: 3 7 MIN gives 3.0.
                            float right = this.GetFloatFromStack();
                            float left = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Min(left, right)));
                            break;
                        }
                    case CrplCore.STATEMENT.MAX:
                        {
                            float right = this.GetFloatFromStack();
                            float left = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Max(left, right)));
                            break;
                        }
                    case CrplCore.STATEMENT.FLOOR:
                        this.stack.Push(new CrplCore.Data(Mathf.Floor(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.CEIL:
                        this.stack.Push(new CrplCore.Data(Mathf.Ceil(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.APPROXIMATELY:
                        {
                            // APPROXIMATELY uses Mathf.Approximately, whose tolerance scales with
                            // the operands' size, and pushes 1 or 0.
                            float right = this.GetFloatFromStack();
                            float left = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Approximately(left, right) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.AND:
                        {
                            // The logic statements read operands as ints and treat any non-zero
                            // value as true. Their results are int 1 or 0.
                            int right = this.GetIntFromStack();
                            int left = this.GetIntFromStack();
                            if (left != 0 && right != 0)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.OR:
                        {
                            int right = this.GetIntFromStack();
                            int left = this.GetIntFromStack();
                            if (left != 0 || right != 0)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.XOR:
                        {
                            int right = this.GetIntFromStack();
                            int left = this.GetIntFromStack();
                            // XOR is true when exactly one operand is non-zero: 3 0 gives 1, 3 5
                            // gives 0, and 0 0 gives 0.
                            if ((left != 0 || right != 0) && (left == 0 || right == 0))
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.NOT:
                        if (this.GetIntFromStack() == 0)
                        {
                            this.stack.Push(new CrplCore.Data(1));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data(0));
                        }
                        break;
                    case CrplCore.STATEMENT.TRUE:
                        this.stack.Push(new CrplCore.Data(1));
                        break;
                    case CrplCore.STATEMENT.FALSE:
                        this.stack.Push(new CrplCore.Data(0));
                        break;
                    case CrplCore.STATEMENT.CREATELIST:
                        // A list value holds a reference to a List<Data>. Statements that change a
                        // list change it in place for every stack entry or variable that holds it.
                        this.stack.Push(new CrplCore.Data(new List<CrplCore.Data>()));
                        break;
                    case CrplCore.STATEMENT.CREATELISTSTARTINGSIZE:
                        {
                            // The new list holds size default Data entries. A size of 0 or less
                            // gives an empty list.
                            int size = this.GetIntFromStack();
                            List<CrplCore.Data> list = new List<CrplCore.Data>();
                            for (int k = 0; k < size; k++)
                            {
                                list.Add(new CrplCore.Data());
                            }
                            this.stack.Push(new CrplCore.Data(list));
                            break;
                        }
                    case CrplCore.STATEMENT.GETLISTELEMENT:
                        {
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            // GETLISTELEMENT pops the index from the top and the list beneath it.
                            // An index outside 0..Count-1 pushes a default Data instead of
                            // failing.
                            if (index >= 0 && index < list.Count)
                            {
                                this.stack.Push(list[index]);
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETLISTELEMENT:
                        {
                            CrplCore.Data value;
                            // SETLISTELEMENT takes the value from the top, then the index, then
                            // the list. An empty stack supplies int 0 as the value. Index Count
                            // appends, so [a b] with index 2 becomes [a b v]. Any other
                            // out-of-range index drops the value silently.
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            if (index >= 0 && index < list.Count)
                            {
                                list[index] = value;
                            }
                            else if (index == list.Count)
                            {
                                list.Add(value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.APPENDTOLIST:
                        {
                            // APPENDTOLIST and PREPENDTOLIST take the value from the top and the
                            // list beneath it. An empty stack supplies int 0 as the value.
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            List<CrplCore.Data> list = this.GetListFromStack();
                            list.Add(value);
                            break;
                        }
                    case CrplCore.STATEMENT.PREPENDTOLIST:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            List<CrplCore.Data> list = this.GetListFromStack();
                            list.Insert(0, value);
                            break;
                        }
                    case CrplCore.STATEMENT.APPENDSTACKTOLIST:
                        {
                            // The list must be on top. Every item beneath it is then moved into
                            // the list, which empties the stack. Items are taken top first, so
                            // with 1 2 3 pushed in that order the list gains 3, 2, 1.
                            List<CrplCore.Data> list = this.GetListFromStack();
                            while (this.stack.Count > 0)
                            {
                                CrplCore.Data value = this.stack.Pop();
                                list.Add(value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.PREPENDSTACKTOLIST:
                        {
                            // Inserting each popped item at the front reverses the pop order. With
                            // 1 2 3 pushed in that order, they end up as 1, 2, 3 at the head of
                            // the list.
                            List<CrplCore.Data> list = this.GetListFromStack();
                            while (this.stack.Count > 0)
                            {
                                CrplCore.Data value = this.stack.Pop();
                                list.Insert(0, value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.INSERTLISTELEMENT:
                        {
                            // INSERTLISTELEMENT accepts indices 0..Count, where Count appends. Any
                            // other index drops the value after all three operands are popped.
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            if (index >= 0 && index <= list.Count)
                            {
                                list.Insert(index, value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REMOVELISTELEMENT:
                        {
                            // REMOVELISTELEMENT ignores an out-of-range index after popping both
                            // operands.
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            if (index >= 0 && index < list.Count)
                            {
                                list.RemoveAt(index);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETLISTCOUNT:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            this.stack.Push(new CrplCore.Data(list.Count));
                            break;
                        }
                    case CrplCore.STATEMENT.COPYLIST:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            // COPYLIST copies only the outer list. Nested list values still refer
                            // to the same inner List objects; DEEPCOPYLIST uses DeepCopyList
                            // instead.
                            List<CrplCore.Data> copy = new List<CrplCore.Data>(list);
                            this.stack.Push(new CrplCore.Data(copy));
                            break;
                        }
                    case CrplCore.STATEMENT.DEEPCOPYLIST:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            this.stack.Push(new CrplCore.Data(this.DeepCopyList(list)));
                            break;
                        }
                    case CrplCore.STATEMENT.GETKEY:
                        {
                            // The key name is matched against UnityEngine.KeyCode names, ignoring
                            // case. An unknown name writes a warning with the script line number
                            // to the trace queue and pushes 0.
                            string keyName = this.GetStringFromStack();
                            try
                            {
                                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), keyName, true);
                                this.stack.Push(new CrplCore.Data(Input.GetKey(key) ? 1 : 0));
                            }
                            catch (Exception)
                            {
                                this.traceQueue.Enqueue("WARNING: GetKey on illegal value: " + keyName + " at line " + command.lineNumber);
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETKEYDOWN:
                        {
                            string keyName = this.GetStringFromStack();
                            try
                            {
                                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), keyName, true);
                                // On updates flagged speedFrame, key-down and key-up edges read as
                                // 0. A script must not rely on seeing each press or release.
                                if (GameSpace.instance.speedFrame)
                                {
                                    this.stack.Push(new CrplCore.Data(0));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data(Input.GetKeyDown(key) ? 1 : 0));
                                }
                            }
                            catch (Exception)
                            {
                                this.traceQueue.Enqueue("WARNING: GetKeyDown on illegal value: " + keyName + " at line " + command.lineNumber);
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETKEYUP:
                        {
                            string keyName = this.GetStringFromStack();
                            try
                            {
                                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), keyName, true);
                                if (GameSpace.instance.speedFrame)
                                {
                                    this.stack.Push(new CrplCore.Data(0));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data(Input.GetKeyUp(key) ? 1 : 0));
                                }
                            }
                            catch (Exception)
                            {
                                this.traceQueue.Enqueue("WARNING: GetKeyUp on illegal value: " + keyName + " at line " + command.lineNumber);
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSEBUTTON:
                        {
                            int button = this.GetIntFromStack();
                            // The held-button test also requires that no UI object is under the
                            // pointer, so presses over interface elements read as 0.
                            this.stack.Push(new CrplCore.Data((UICamera.hoveredObject == null && Input.GetMouseButton(button)) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSEBUTTONDOWN:
                        {
                            int button = this.GetIntFromStack();
                            // Button-down edges follow both the speedFrame rule and the UI-hover
                            // rule.
                            if (GameSpace.instance.speedFrame)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data((UICamera.hoveredObject == null && Input.GetMouseButtonDown(button)) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSEBUTTONUP:
                        {
                            int button = this.GetIntFromStack();
                            if (GameSpace.instance.speedFrame)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                // Button-up edges follow the speedFrame rule but have no UI-hover
                                // test, so a release over an interface element is still reported.
                                this.stack.Push(new CrplCore.Data(Input.GetMouseButtonUp(button) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSESCREENPOSITION:
                        // Pushes the pointer position as fractions of the screen, x then y. On a
                        // 1920 by 1080 screen, the pixel (960, 270) gives 0.5 and 0.25.
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.x / (float)Screen.width));
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.y / (float)Screen.height));
                        break;
                    case CrplCore.STATEMENT.GETMOUSESCREENPIXELPOSITION:
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.x));
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.y));
                        break;
                    case CrplCore.STATEMENT.GETMOUSEPOSITION:
                        {
                            // The main camera converts the pointer to world coordinates, the same
                            // units as CURRENTPIXELCOORDS and CELLTOPIXEL.
                            Vector3 worldPos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                            this.stack.Push(new CrplCore.Data(worldPos.x));
                            this.stack.Push(new CrplCore.Data(worldPos.y));
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSECELL:
                        {
                            Vector3 worldPos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                            // GETMOUSECELL converts the same world point to game-space cells and
                            // pushes x, then y.
                            this.stack.Push(new CrplCore.Data(GameSpace.instance.GetGameSpaceX(worldPos.x)));
                            this.stack.Push(new CrplCore.Data(GameSpace.instance.GetGameSpaceY(worldPos.y)));
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLENORMALKEYINPUT:
                        {
                            int enable = this.GetIntFromStack();
                            // ENABLENORMALKEYINPUT, ENABLENORMALMOUSE, ENABLEALTERNATECONTROLMODE
                            // and ENABLENORMALZOOMCONTROL treat any non-zero value as enable. The
                            // mouse setting is stored inverted, as mouseDisabled.
                            GameSpace.instance.keyboardInput = ((enable != 0) ? true : false);
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLENORMALMOUSE:
                        {
                            int enable = this.GetIntFromStack();
                            GameSpace.instance.commandCenter.mouseDisabled = ((enable != 0) ? false : true);
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLEALTERNATECONTROLMODE:
                        {
                            int enable = this.GetIntFromStack();
                            GameSpace.instance.alternateControlMode = ((enable != 0) ? true : false);
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLENORMALZOOMCONTROL:
                        {
                            int enable = this.GetIntFromStack();
                            GameSpace.instance.zoomControl = (enable != 0);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCAMERAPOSITION:
                        {
                            // SETCAMERAPOSITION takes world x and y, with y on top, and moves the
                            // map to that point at a fixed z of -500.
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            GameSpace.instance.MoveMap(new Vector3(x, y, -500f));
                            break;
                        }
                    case CrplCore.STATEMENT.GETCAMERAPOSITION:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.mainCamera.transform.position.x));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.mainCamera.transform.position.y));
                        break;
                    case CrplCore.STATEMENT.SETCAMERAZOOM:
                        {
                            // Script zoom levels are offset by 4 from the internal notch. The
                            // popped int plus 4 is clamped to 4..16, so script values 0..12 are
                            // usable. Example: 3 sets notch 7, -2 clamps to 4, and 20 clamps to
                            // 16. The zoom slider is then synced to the new notch.
                            float zoom = (float)this.GetIntFromStack();
                            zoom += 4f;
                            if (zoom < 4f)
                            {
                                zoom = 4f;
                            }
                            else if (zoom > 16f)
                            {
                                zoom = 16f;
                            }
                            GameSpace.instance.SetZoom(zoom);
                            GameSpace.instance.SetZoomSliderBasedOnNotch();
                            break;
                        }
                    case CrplCore.STATEMENT.GETCAMERAZOOM:
                        {
                            // GETCAMERAZOOM removes the offset again, so notch 7 reads back as 3.
                            // The result is pushed as a float, although SETCAMERAZOOM reads an
                            // int.
                            float zoomNotch = GameSpace.instance.GetZoomNotch();
                            this.stack.Push(new CrplCore.Data(zoomNotch - 4f));
                            break;
                        }
                    case CrplCore.STATEMENT.RESETGAMETIME:
                        GameSpace.instance.updateCount = 0;
                        break;
                    case CrplCore.STATEMENT.SETGAMETIME:
                        {
                            // SETGAMETIME converts seconds to update frames at 30 per second,
                            // truncating: 2.5 s gives 75 frames and 0.05 s gives 1. Negative
                            // values become 0.
                            float seconds = this.GetFloatFromStack();
                            if (seconds < 0f)
                            {
                                seconds = 0f;
                            }
                            GameSpace.instance.updateCount = (int)(seconds * 30f);
                            break;
                        }
                    case CrplCore.STATEMENT.SETGAMETIMEFRAMES:
                        {
                            int frames = this.GetIntFromStack();
                            // SETGAMETIMEFRAMES writes the frame count directly, with negatives
                            // clamped to 0. RESETGAMETIME is the same as writing 0.
                            if (frames < 0)
                            {
                                frames = 0;
                            }
                            GameSpace.instance.updateCount = frames;
                            break;
                        }
                    case CrplCore.STATEMENT.GETGAMETIMEFRAMES:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.updateCount));
                        break;
                    case CrplCore.STATEMENT.PAUSEGAME:
                        // PAUSEGAME takes effect only while GameSpace's pauseCount is not
                        // positive. UNPAUSEGAME clears the flag without that check.
                        if (GameSpace.instance.pauseCount <= 0)
                        {
                            GameSpace.instance.paused = true;
                        }
                        break;
                    case CrplCore.STATEMENT.UNPAUSEGAME:
                        GameSpace.instance.paused = false;
                        break;
                    case CrplCore.STATEMENT.OPERATEWHILEPAUSED:
                        // Only exactly 1 turns on running while paused. Any other value, such as 2
                        // or -1, turns it off.
                        this.operateWhilePaused = (this.GetIntFromStack() == 1);
                        break;
                    case CrplCore.STATEMENT.ISPAUSED:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.paused ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.USERCANCEL:
                        GameSpace.instance.commandCenter.OnCancelButtonDown();
                        break;
                    case CrplCore.STATEMENT.GETSCORE:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.score));
                        break;
                    case CrplCore.STATEMENT.SETADDITIONALSCORE:
                        {
                            // SETADDITIONALSCORE replaces the extra score. ADDADDITIONALSCORE adds
                            // to it, and a negative amount lowers it.
                            int score = this.GetIntFromStack();
                            GameSpace.instance.additionalScore = score;
                            break;
                        }
                    case CrplCore.STATEMENT.GETADDITIONALSCORE:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.additionalScore));
                        break;
                    case CrplCore.STATEMENT.ADDADDITIONALSCORE:
                        {
                            int amount = this.GetIntFromStack();
                            GameSpace.instance.additionalScore += amount;
                            break;
                        }
                    case CrplCore.STATEMENT.GETMISSIONMODE:
                        this.stack.Push(new CrplCore.Data(GameSpace.missionMode));
                        break;
                    case CrplCore.STATEMENT.SHOWMESSAGEDIALOG:
                        {
                            // Arguments come off the stack title last, so scripts push the title,
                            // the first button label, then the second. The player's choice comes
                            // back later through infoMessageResult and the
                            // SHOWMESSAGEDIALOGCALLBACK entry at the top of this method.
                            string buttonB = this.GetStringFromStack();
                            string buttonA = this.GetStringFromStack();
                            string title = this.GetStringFromStack();
                            this.ShowMessageDialog(title, buttonA, buttonB);
                            break;
                        }
                    case CrplCore.STATEMENT.ISMESSAGEDIALOGSHOWING:
                        // The panel lookup runs only while infoPanel is null; after that the
                        // cached object is reused.
                        if (this.infoPanel == null)
                        {
                            this.infoPanel = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
                        }
                        this.stack.Push(new CrplCore.Data(this.infoPanel.active ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.EQ0:
                        {
                            // EQ0 and NEQ0 treat an empty stack as int 0, so EQ0 pushes 1 on an
                            // empty stack. Floats are compared exactly, so 0.0001 counts as
                            // non-zero. Any other type is read through GetInt.
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            bool isZero = false;
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                isZero = (value.GetFloat() == 0f);
                            }
                            else
                            {
                                isZero = (value.GetInt() == 0);
                            }
                            if (isZero)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.NEQ0:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            bool isNonZero = false;
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                isNonZero = (value.GetFloat() != 0f);
                            }
                            else
                            {
                                isNonZero = (value.GetInt() != 0);
                            }
                            if (isNonZero)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.MAPWIDTH:
                        // MAPWIDTH and MAPHEIGHT are the game-space dimensions in cells, the same
                        // bounds the coordinate checks below use.
                        this.stack.Push(new CrplCore.Data(GameSpace.GAMESPACE_WIDTH));
                        break;
                    case CrplCore.STATEMENT.MAPHEIGHT:
                        this.stack.Push(new CrplCore.Data(GameSpace.GAMESPACE_HEIGHT));
                        break;
                    case CrplCore.STATEMENT.SCREENWIDTH:
                        this.stack.Push(new CrplCore.Data(Screen.width));
                        break;
                    case CrplCore.STATEMENT.SCREENHEIGHT:
                        this.stack.Push(new CrplCore.Data(Screen.height));
                        break;
                    case CrplCore.STATEMENT.DELAY:
                        // DELAY only records the frame count. The check after the increment stops
                        // the run right after this statement, and the delay gate at the top
                        // resumes at the next statement once that many calls have passed. In an
                        // AWAKE or GAMELOADED run there is no stop.
                        this.delay = this.GetIntFromStack();
                        this.currentDelayCount = 0;
                        break;
                    case CrplCore.STATEMENT.DEBUG:
                        {
                            // DEBUG peeks, so the value stays on the stack. It writes the type and
                            // the int, float and string readings of that value to the Unity log,
                            // not to the trace queue.
                            CrplCore.Data value = this.stack.Peek();
                            Debug.Log(string.Concat(new object[]
                            {
                            value.GetType(),
                            " ",
                            value.GetInt(),
                            " ",
                            value.GetFloat(),
                            " ",
                            value.GetString()
                            }));
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE:
                        this.traceQueue.Enqueue(this.GetStringFromStack());
                        break;
                    case CrplCore.STATEMENT.TRACE2:
                        {
                            // TRACE2 to TRACE5 pop their pieces in reverse and join them with
                            // single spaces in push order. For example, "a" "b" TRACE2 queues "a
                            // b".
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = first + " " + second;
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE3:
                        {
                            string third = this.GetStringFromStack();
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = string.Concat(new string[]
                            {
                            first,
                            " ",
                            second,
                            " ",
                            third
                            });
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE4:
                        {
                            string fourth = this.GetStringFromStack();
                            string third = this.GetStringFromStack();
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = string.Concat(new string[]
                            {
                            first,
                            " ",
                            second,
                            " ",
                            third,
                            " ",
                            fourth
                            });
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE5:
                        {
                            string fifth = this.GetStringFromStack();
                            string fourth = this.GetStringFromStack();
                            string third = this.GetStringFromStack();
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = string.Concat(new string[]
                            {
                            first,
                            " ",
                            second,
                            " ",
                            third,
                            " ",
                            fourth,
                            " ",
                            fifth
                            });
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACESTACK:
                        {
                            StringBuilder sb = new StringBuilder();
                            // Each stack entry becomes one line. Int, float, string and NONE
                            // values get a type prefix; other types, such as lists, get none. The
                            // whole dump, framed by the two marker lines, is queued as a single
                            // trace entry.
                            foreach (CrplCore.Data value in this.stack)
                            {
                                StringBuilder line = new StringBuilder();
                                if (value.GetType() == CrplCore.Data.TYPE.INT)
                                {
                                    line.Append("int: ");
                                }
                                else if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                                {
                                    line.Append("float: ");
                                }
                                else if (value.GetType() == CrplCore.Data.TYPE.STRING)
                                {
                                    line.Append("string: ");
                                }
                                else if (value.GetType() == CrplCore.Data.TYPE.NONE)
                                {
                                    line.Append("null: ");
                                }
                                line.Append(value.GetString());
                                line.Append("\n");
                                sb.Append(line);
                            }
                            sb.Insert(0, "-- Stack Top --\n");
                            sb.Append("-- Stack Bottom --\n");
                            this.traceQueue.Enqueue(sb.ToString());
                            break;
                        }
                    case CrplCore.STATEMENT.CLEARTRACELOG:
                        // CLEARTRACELOG empties the queue itself. SHOWTRACELOG and HIDETRACELOG
                        // only toggle the owning unit's trace window flag.
                        this.traceQueue.Clear();
                        break;
                    case CrplCore.STATEMENT.SHOWTRACELOG:
                        this.baseUnit.showTraceWindow = true;
                        break;
                    case CrplCore.STATEMENT.HIDETRACELOG:
                        this.baseUnit.showTraceWindow = false;
                        break;
                    case CrplCore.STATEMENT.GETUPDATECOUNT:
                        // This is the script's own updateCount field, separate from
                        // GameSpace.instance.updateCount, which the game-time statements use.
                        this.stack.Push(new CrplCore.Data(this.updateCount));
                        break;
                    case CrplCore.STATEMENT.ELAPSEDTIME:
                        // DateTime ticks are 100 ns, so dividing the difference from appStartTime
                        // by 10000 gives milliseconds as a float. This is wall-clock time, so it
                        // keeps running while the game is paused.
                        this.stack.Push(new CrplCore.Data((DateTime.Now.Ticks - GameSpace.appStartTime) / 10000f));
                        break;
                    case CrplCore.STATEMENT.RANDINT:
                        {
                            // RANDINT pops max from the top, then min. It returns min plus the
                            // truncated product of a random draw and max - min. For draws in 0..1
                            // the result runs from min to max - 1: min 2, max 5 and draw 0.7 give
                            // offset (int)2.1 = 2, so the result is 4. A draw of exactly 1.0 is
                            // lowered to 0.99999 so it cannot produce max.
                            int max = this.GetIntFromStack();
                            int min = this.GetIntFromStack();
                            int range = max - min;
                            double rand = GameSpace.instance.RandDouble();
                            if (rand == 1.0)
                            {
                                rand = 0.99999;
                            }
                            int offset = (int)(rand * (double)range);
                            this.stack.Push(new CrplCore.Data(min + offset));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDFLOAT:
                        // RANDFLOAT narrows the game's random double to a float.
                        this.stack.Push(new CrplCore.Data((float)GameSpace.instance.RandDouble()));
                        break;
                    case CrplCore.STATEMENT.RANDCOORDS:
                        {
                            // Random cells are random draws scaled by the map size and truncated.
                            // x is pushed before y.
                            int x = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_WIDTH);
                            int y = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_HEIGHT);
                            this.stack.Push(new CrplCore.Data(x));
                            this.stack.Push(new CrplCore.Data(y));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDCOORDSINRANGE:
                        {
                            // RANDCOORDSINRANGE pops range from the top, then y, then x. It draws
                            // cells from the square from centre - range to centre + range (width 2
                            // * range + 1) until one lies on the map and within range of the
                            // centre. Example: centre (10, 10) with range 2 draws x and y from
                            // 8..12, and a corner such as (12, 12), 2.83 away, is rejected.
                            float range = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            float diameter = range * 2f + 1f;
                            int attempts = 0;
                            bool done = false;
                            while (!done)
                            {
                                int randX = (int)((float)x - range + (float)GameSpace.instance.RandDouble() * diameter);
                                int randY = (int)((float)y - range + (float)GameSpace.instance.RandDouble() * diameter);
                                if (randX >= 0 && randY >= 0 && randX < GameSpace.GAMESPACE_WIDTH && randY < GameSpace.GAMESPACE_HEIGHT && Mathf.Sqrt((float)((x - randX) * (x - randX) + (y - randY) * (y - randY))) <= range)
                                {
                                    this.stack.Push(new CrplCore.Data(randX));
                                    this.stack.Push(new CrplCore.Data(randY));
                                    // This break leaves only the retry loop; the switch's own
                                    // break follows after it.
                                    break;
                                }
                                attempts++;
                                // After 1001 misses, for example when the centre lies far off the
                                // map, the centre itself is pushed. The statement therefore always
                                // yields two values.
                                if (attempts > 1000)
                                {
                                    this.stack.Push(new CrplCore.Data(x));
                                    this.stack.Push(new CrplCore.Data(y));
                                    done = true;
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.RANDXCOORD:
                        {
                            int x = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_WIDTH);
                            this.stack.Push(new CrplCore.Data(x));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDYCOORD:
                        {
                            int y = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_HEIGHT);
                            this.stack.Push(new CrplCore.Data(y));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDUNITCOORDS:
                        {
                            int x;
                            int y;
                            // RANDUNITCOORDS pushes -1 -1 when GetRandomUnit finds nothing.
                            if (this.GetRandomUnit(out x, out y))
                            {
                                this.stack.Push(new CrplCore.Data(x));
                                this.stack.Push(new CrplCore.Data(y));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(-1));
                                this.stack.Push(new CrplCore.Data(-1));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CURRENTCOORDS:
                        // CURRENTCOORDS gives this unit's position in cells. CURRENTPIXELCOORDS,
                        // further down, gives its raw world coordinates.
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceX()));
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceY()));
                        break;
                    case CrplCore.STATEMENT.CURRENTX:
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceX()));
                        break;
                    case CrplCore.STATEMENT.CURRENTY:
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceY()));
                        break;
                    case CrplCore.STATEMENT.SETCURRENTCOORDS:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // SETCURRENTCOORDS, SETCURRENTX and SETCURRENTY write the cell's world
                            // coordinates straight onto the unit, bypassing the movement queue. A
                            // queued move continues from the new spot on the next call.
                            this.baseUnit.coordX = GameSpace.instance.GetWorldX(x);
                            this.baseUnit.coordY = GameSpace.instance.GetWorldY(y);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCURRENTX:
                        {
                            int x = this.GetIntFromStack();
                            this.baseUnit.coordX = GameSpace.instance.GetWorldX(x);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCURRENTY:
                        {
                            int y = this.GetIntFromStack();
                            this.baseUnit.coordY = GameSpace.instance.GetWorldY(y);
                            break;
                        }
                    case CrplCore.STATEMENT.CURRENTPIXELCOORDS:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.coordX));
                        this.stack.Push(new CrplCore.Data(this.baseUnit.coordY));
                        break;
                    case CrplCore.STATEMENT.GETUNITTRANSFORMPOSITION:
                        // Pushes the Unity transform position with x first and z on top, rather
                        // than the coordX and coordY fields.
                        this.stack.Push(new CrplCore.Data(this.baseUnit.transform.position.x));
                        this.stack.Push(new CrplCore.Data(this.baseUnit.transform.position.y));
                        this.stack.Push(new CrplCore.Data(this.baseUnit.transform.position.z));
                        break;
                    case CrplCore.STATEMENT.SETSCREENMODE:
                        {
                            int screenMode = this.GetIntFromStack();
                            // The screen-placement statements affect only CRPLTowerManager units.
                            // For other units the arguments are still popped and then discarded.
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenMode = (screenMode != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENCOORDS:
                        {
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = x;
                                (this.baseUnit as CRPLTowerManager).screenY = y;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENCOORDX:
                        {
                            float x = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = x;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENCOORDY:
                        {
                            float y = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenY = y;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENPIXELCOORDS:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // The pixel versions store fractions of the screen: x 480 on a
                            // 1920-wide screen becomes 0.25, the form SETSCREENCOORDS writes
                            // directly.
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = (float)x / (float)Screen.width;
                                (this.baseUnit as CRPLTowerManager).screenY = (float)y / (float)Screen.height;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENPIXELCOORDX:
                        {
                            int x = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = (float)x / (float)Screen.width;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENPIXELCOORDY:
                        {
                            int y = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenY = (float)y / (float)Screen.height;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTARGETOFFSETX:
                        // This unit's target offsets are read and written as floats, with no
                        // conversion.
                        this.stack.Push(new CrplCore.Data(this.baseUnit.targetCoordOffsetX));
                        break;
                    case CrplCore.STATEMENT.GETTARGETOFFSETY:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.targetCoordOffsetY));
                        break;
                    case CrplCore.STATEMENT.SETTARGETOFFSETX:
                        {
                            float offset = this.GetFloatFromStack();
                            this.baseUnit.targetCoordOffsetX = offset;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTARGETOFFSETY:
                        {
                            float offset = this.GetFloatFromStack();
                            this.baseUnit.targetCoordOffsetY = offset;
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITTARGETOFFSETX:
                        {
                            // For an unknown uid nothing is pushed, so the stack ends up one item
                            // shorter than on success.
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                this.stack.Push(new CrplCore.Data(unit.targetCoordOffsetX));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITTARGETOFFSETY:
                        {
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                this.stack.Push(new CrplCore.Data(unit.targetCoordOffsetY));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITTARGETOFFSETX:
                        {
                            // The offset is on top and the uid beneath it. An unknown uid discards
                            // the offset.
                            float offset = this.GetFloatFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.targetCoordOffsetX = offset;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITTARGETOFFSETY:
                        {
                            float offset = this.GetFloatFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.targetCoordOffsetY = offset;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITSELECTABLEOVERRIDE:
                        {
                            // A selectable flag of 0 sets overrideNoSelect; any other value clears
                            // it. The uid sits beneath the flag.
                            int selectable = this.GetIntFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.overrideNoSelect = (selectable == 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CELLTOPIXEL:
                        {
                            // CELLTOPIXEL pops y, then x, as ints and pushes the world x and y of
                            // that cell. PIXELTOCELL does the reverse from floats.
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            float worldX = GameSpace.instance.GetWorldX(x);
                            float worldY = GameSpace.instance.GetWorldY(y);
                            this.stack.Push(new CrplCore.Data(worldX));
                            this.stack.Push(new CrplCore.Data(worldY));
                            break;
                        }
                    case CrplCore.STATEMENT.PIXELTOCELL:
                        {
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            float gameSpaceX = GameSpace.instance.GetGameSpaceX(x);
                            float gameSpaceY = GameSpace.instance.GetGameSpaceY(y);
                            this.stack.Push(new CrplCore.Data(gameSpaceX));
                            this.stack.Push(new CrplCore.Data(gameSpaceY));
                            break;
                        }
                    case CrplCore.STATEMENT.CREATERUNNER:
                        {
                            // CREATERUNNER pops the payload from the top, then health, speed, y
                            // and x. GetCreeperFromFloat turns the payload float into creeper
                            // units before the runner is created.
                            float payload = this.GetFloatFromStack();
                            float health = this.GetFloatFromStack();
                            float speed = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.CreateRunner(x, y, speed, health, this.GetCreeperFromFloat(payload));
                            break;
                        }
                    case CrplCore.STATEMENT.CREATESPORE:
                        {
                            // CREATESPORE's push order is x, y, targetX, targetY, health, payload.
                            // The payload is converted with GetCreeperFromFloat, as for runners.
                            float payload = this.GetFloatFromStack();
                            float health = this.GetFloatFromStack();
                            int targetY = this.GetIntFromStack();
                            int targetX = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.CreateSpore(x, y, targetX, targetY, health, this.GetCreeperFromFloat(payload));
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEEFFECT:
                        {
                            // CREATEEFFECT pops seven values, with the effect type deepest. It
                            // passes -1 where CREATEEFFECTCLIPPED passes the abortTime it pops
                            // from the top.
                            float speed = this.GetFloatFromStack();
                            float scaleY = this.GetFloatFromStack();
                            float scaleX = this.GetFloatFromStack();
                            float z = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            int effectType = this.GetIntFromStack();
                            this.CreateEffect(effectType, x, y, z, scaleX, scaleY, speed, -1);
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEEFFECTCLIPPED:
                        {
                            int abortTime = this.GetIntFromStack();
                            float speed = this.GetFloatFromStack();
                            float scaleY = this.GetFloatFromStack();
                            float scaleX = this.GetFloatFromStack();
                            float z = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            int effectType = this.GetIntFromStack();
                            this.CreateEffect(effectType, x, y, z, scaleX, scaleY, speed, abortTime);
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEMIST:
                        {
                            // CREATEMIST takes colour channels as 0..255 ints, blue on top, and
                            // divides each by 255. Example: 255 128 0 gives Color(1, 0.502, 0).
                            int blue = this.GetIntFromStack();
                            int green = this.GetIntFromStack();
                            int red = this.GetIntFromStack();
                            float z = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            MistManager.GetMist(x, y, z, new Color((float)red / 255f, (float)green / 255f, (float)blue / 255f));
                            break;
                        }
                    case CrplCore.STATEMENT.GETDIGITALIS:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // Off-map reads push int 0 instead of failing. On-map values are
                            // converted with GetFloatFromCreeper.
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(this.GetFloatFromCreeper(GameSpace.instance.digitalis.GetDigitalis(x, y))));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETDIGITALIS:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // Digitalis is written only on cells that are growth spots. The float
                            // is stored scaled by 1,000,000 and truncated, so 0.25 stores 250000.
                            // Any negative amount stores -1000000.
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && GameSpace.instance.digitalis.growthData[x + y * GameSpace.GAMESPACE_WIDTH])
                            {
                                int raw = (int)(1000000f * amount);
                                if (amount < 0f)
                                {
                                    raw = -1000000;
                                }
                                GameSpace.instance.digitalis.digitalisData[x + y * GameSpace.GAMESPACE_WIDTH] = raw;
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.GETDIGITALISRAW:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.digitalis.GetDigitalis(x, y)));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETDIGITALISRAW:
                        {
                            // SETDIGITALISRAW stores the int unscaled, under the same bounds and
                            // growth-spot conditions.
                            int amount = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && GameSpace.instance.digitalis.growthData[x + y * GameSpace.GAMESPACE_WIDTH])
                            {
                                GameSpace.instance.digitalis.digitalisData[x + y * GameSpace.GAMESPACE_WIDTH] = amount;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETDIGITALISGROWTH:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.digitalis.GetGrowthSpot(x, y) ? 1 : 0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETDIGITALISGROWTH:
                        {
                            // Any non-zero value adds a growth spot and 0 removes it. forceRefresh
                            // is set only for on-map cells; off-map requests change nothing.
                            int growth = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                if (growth != 0)
                                {
                                    GameSpace.instance.digitalis.AddGrowthSpot(x, y, false);
                                }
                                else
                                {
                                    GameSpace.instance.digitalis.RemoveGrowthSpot(x, y, false);
                                }
                                GameSpace.instance.digitalis.forceRefresh = true;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ISDIGITALISCONNECTED:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.stack.Push(new CrplCore.Data(GameSpace.instance.digitalis.IsConnected(x, y) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.GETCREEPER:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // GETCREEPER passes the cell to GetCreeper without a bounds test here.
                            // It converts the raw amount to a float with GetFloatFromCreeper.
                            int creeper = GameSpace.instance.creeperSimulation.GetCreeper(x, y, false);
                            this.stack.Push(new CrplCore.Data(this.GetFloatFromCreeper(creeper)));
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPER:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                // SETCREEPER and SETCREEPERNOLOWER differ only in the last
                                // argument to SetCreeper: false for SETCREEPER, true for
                                // SETCREEPERNOLOWER. Off-map cells are ignored after popping.
                                GameSpace.instance.creeperSimulation.SetCreeper(this.GetCreeperFromFloat(amount), x, y, false);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERNOLOWER:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.creeperSimulation.SetCreeper(this.GetCreeperFromFloat(amount), x, y, true);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ADDCREEPER:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // ADDCREEPER adds the converted amount through AddCreeper instead of
                            // replacing the cell's value.
                            GameSpace.instance.creeperSimulation.AddCreeper(x, y, this.GetCreeperFromFloat(amount), true, false);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATE:
                        {
                            float rate = this.GetFloatFromStack();
                            // Flow rates are stored divided by 5, so a script rate of 5 gives a
                            // multiplier of 1 and a rate of 1 gives 0.2. SETCREEPERFLOWRATE sets
                            // both axes; the RL and UD forms set one axis each.
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_RL = rate / 5f;
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATERL:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_RL = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEUD:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEONDIGITALIS:
                        {
                            float rate = this.GetFloatFromStack();
                            // The digitalis variants set the separate multipliers used on
                            // digitalis, with the same division by 5.
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_RL = rate / 5f;
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEONDIGITALISRL:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_RL = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEONDIGITALISUD:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPEREVAPORATIONLIMIT:
                        {
                            int limit = this.GetIntFromStack();
                            // Negative limits are ignored and the old value is kept. The same rule
                            // applies to SETCREEPERMAX and SETANTICREEPERMAX.
                            if (limit >= 0 && limit <= 2147483647)
                            {
                                GameSpace.instance.creeperSimulation.MIN_HEAT = limit;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERMAX:
                        {
                            int max = this.GetIntFromStack();
                            if (max >= 0 && max <= 2147483647)
                            {
                                GameSpace.instance.creeperSimulation.MAX_HEAT = max;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETANTICREEPERMAX:
                        {
                            int max = this.GetIntFromStack();
                            if (max >= 0 && max <= 2147483647)
                            {
                                GameSpace.instance.creeperSimulation.MAX_ACHEAT = max;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERCOLORS:
                        {
                            // SETCREEPERCOLORS pops six 0..255 ints with anti-creeper blue on top.
                            // Push order is creeper red, green, blue, then anti-creeper red,
                            // green, blue. Each value is divided by 255 before
                            // RefreshCreeperTexture.
                            int acBlue = this.GetIntFromStack();
                            int acGreen = this.GetIntFromStack();
                            int acRed = this.GetIntFromStack();
                            int blue = this.GetIntFromStack();
                            int green = this.GetIntFromStack();
                            int red = this.GetIntFromStack();
                            GameSpace.instance.creeperSimulation.RefreshCreeperTexture((float)red / 255f, (float)green / 255f, (float)blue / 255f, (float)acRed / 255f, (float)acGreen / 255f, (float)acBlue / 255f);
                            break;
                        }
                    case CrplCore.STATEMENT.GETCREEPERCOLORS:
                        // GETCREEPERCOLORS pushes the six stored values in the order
                        // SETCREEPERCOLORS takes its arguments, so anti-creeper blue ends on top.
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastCreeperRed));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastCreeperGreen));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastCreeperBlue));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastACRed));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastACGreen));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastACBlue));
                        break;
                    case CrplCore.STATEMENT.FLOODFILLTERRAIN:
                        {
                            // FLOODFILLTERRAIN pops the limit from the top, then fullCellsOnly,
                            // avoidOccupied, maxHeight, minHeight, y and x.
                            int limit = this.GetIntFromStack();
                            int fullCellsOnly = this.GetIntFromStack();
                            int avoidOccupied = this.GetIntFromStack();
                            int maxHeight = this.GetIntFromStack();
                            int minHeight = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // Script heights are one above stored terrain values (GETTERRAIN adds
                            // 1), so each bound is lowered by 1. A negative bound becomes 500, the
                            // stored value GETTERRAIN and GETVOID treat as void. Example: min 1
                            // and max 5 are passed on as 0 and 4.
                            if (minHeight < 0)
                            {
                                minHeight = 500;
                            }
                            else
                            {
                                minHeight--;
                            }
                            if (maxHeight < 0)
                            {
                                maxHeight = 500;
                            }
                            else
                            {
                                maxHeight--;
                            }
                            if (limit < 0)
                            {
                                // A negative cell limit is turned into int.MaxValue, so the fill
                                // is not capped.
                                limit = int.MaxValue;
                            }
                            // An off-map start pushes an empty list. Each boolean option is on
                            // only for exactly 1, so 2 counts as off.
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(new List<CrplCore.Data>()));
                            }
                            else
                            {
                                List<CrplCore.Data> cells;
                                // The start cell is passed as the row-major index x + y * width,
                                // the layout every map array here uses.
                                this.FloodFillTerrain(x + y * GameSpace.GAMESPACE_WIDTH, minHeight, maxHeight, avoidOccupied == 1, fullCellsOnly == 1, limit, out cells);
                                this.stack.Push(new CrplCore.Data(cells));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.PATHFINDTERRAIN:
                        {
                            int fullCellsOnly = this.GetIntFromStack();
                            int avoidOccupied = this.GetIntFromStack();
                            int maxHeight = this.GetIntFromStack();
                            int minHeight = this.GetIntFromStack();
                            int goalY = this.GetIntFromStack();
                            int goalX = this.GetIntFromStack();
                            int startY = this.GetIntFromStack();
                            int startX = this.GetIntFromStack();
                            if (minHeight < 0)
                            {
                                minHeight = 500;
                            }
                            else
                            {
                                minHeight--;
                            }
                            if (maxHeight < 0)
                            {
                                maxHeight = 500;
                            }
                            else
                            {
                                maxHeight--;
                            }
                            // Both start and goal must be on the map; otherwise an empty list is
                            // pushed without searching.
                            if (startX < 0 || startY < 0 || startX >= GameSpace.GAMESPACE_WIDTH || startY >= GameSpace.GAMESPACE_HEIGHT || goalX < 0 || goalY < 0 || goalX >= GameSpace.GAMESPACE_WIDTH || goalY >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(new List<CrplCore.Data>()));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(this.GetCourseTerrain(startX + startY * GameSpace.GAMESPACE_WIDTH, goalX + goalY * GameSpace.GAMESPACE_WIDTH, minHeight, maxHeight, avoidOccupied == 1, fullCellsOnly == 1)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ISCREEPERINRANGE:
                        {
                            // ISCREEPERINRANGE pops antiCreeper from the top, then square,
                            // lessThan, amount, range, y and x. The three flags treat any non-zero
                            // value as true.
                            int antiCreeper = this.GetIntFromStack();
                            int square = this.GetIntFromStack();
                            int lessThan = this.GetIntFromStack();
                            int amount = this.GetIntFromStack();
                            int range = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.stack.Push(new CrplCore.Data(this.IsCreeperInRange(x, y, range, amount, lessThan != 0, square != 0, antiCreeper != 0) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.DAMAGECREEPER:
                        {
                            int followTerrain = this.GetIntFromStack();
                            int amount = this.GetIntFromStack();
                            int maxDist = this.GetIntFromStack();
                            int count = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // DAMAGECREEPER pops followTerrain from the top, then amount, maxDist,
                            // count, y and x. The amount is passed negated, so scripts give damage
                            // as a positive number.
                            GameSpace.instance.creeperSimulation.DamageCreeper(x, y, count, maxDist, -amount, followTerrain != 0);
                            break;
                        }
                    case CrplCore.STATEMENT.GETDEEPESTCREEPERCELL:
                        {
                            int deepestCreeperLocation = GameSpace.instance.creeperSimulation.GetDeepestCreeperLocation(false);
                            // GetDeepestCreeperLocation returns a row-major index. -1 -1 is pushed
                            // when the index is negative, larger than the data length, or its cell
                            // holds no positive creeper. Otherwise x = index % width and y = index
                            // / width: with width 100, index 1234 gives (34, 12).
                            if (deepestCreeperLocation < 0 || deepestCreeperLocation > GameSpace.instance.creeperSimulation.data.Length || GameSpace.instance.creeperSimulation.data[deepestCreeperLocation] <= 0)
                            {
                                this.stack.Push(new CrplCore.Data(-1));
                                this.stack.Push(new CrplCore.Data(-1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(deepestCreeperLocation % GameSpace.GAMESPACE_WIDTH));
                                this.stack.Push(new CrplCore.Data(deepestCreeperLocation / GameSpace.GAMESPACE_WIDTH));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETNEARESTGROUNDENEMY:
                        {
                            // GETNEARESTGROUNDENEMY pops antiCreeper, digitalis, creeper, los,
                            // range, y and x, with x deepest. It pushes the cell found by
                            // GetNearestGroundEnemy's out values, x then y.
                            int antiCreeper = this.GetIntFromStack();
                            int digitalis = this.GetIntFromStack();
                            int creeper = this.GetIntFromStack();
                            int los = this.GetIntFromStack();
                            int range = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            int enemyX;
                            int enemyY;
                            this.GetNearestGroundEnemy(x, y, range, los != 0, creeper != 0, digitalis != 0, antiCreeper != 0, out enemyX, out enemyY);
                            this.stack.Push(new CrplCore.Data(enemyX));
                            this.stack.Push(new CrplCore.Data(enemyY));
                            break;
                        }
                    case CrplCore.STATEMENT.GETRUNNERCOUNT:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.runnerCount));
                        break;
                    case CrplCore.STATEMENT.GETGLOBALRUNNERCOUNT:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.runners.Count));
                        break;
                    case CrplCore.STATEMENT.GETCOMMANDNODECOUNT:
                        {
                            // Command nodes still in the list but already destroyed are not
                            // counted.
                            int count = 0;
                            using (List<CommandNodeManager>.Enumerator enumerator = GameSpace.instance.commandNodes.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    if (!enumerator.Current.destroyed)
                                    {
                                        count++;
                                    }
                                }
                            }
                            this.stack.Push(new CrplCore.Data(count));
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITCOUNTINRANGE:
                        {
                            // The range is popped as a float from the top, above y and x, and
                            // passed to GetUnitCount.
                            float range = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            int unitCount = this.GetUnitCount(x, y, range);
                            this.stack.Push(new CrplCore.Data(unitCount));
                            break;
                        }
                    case CrplCore.STATEMENT.ISTERRAINLOS:
                        {
                            int toY = this.GetIntFromStack();
                            int toX = this.GetIntFromStack();
                            int fromY = this.GetIntFromStack();
                            int fromX = this.GetIntFromStack();
                            // ISTERRAINLOS pops toY from the top, then toX, fromY, fromX. When the
                            // bounds test fails it pushes 0 without calling Util.hasLOS.
                            if (toY < 0 || toX < 0 || toY >= GameSpace.GAMESPACE_WIDTH || toX >= GameSpace.GAMESPACE_HEIGHT || fromY < 0 || fromX < 0 || fromY >= GameSpace.GAMESPACE_WIDTH || fromX >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(Util.hasLOS(fromX, fromY, toX, toY, false, false) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETALLUNITSINRANGE:
                        {
                            int square = this.GetIntFromStack();
                            float range = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // GETALLUNITSINRANGE, GETUNITSINRANGE and GETENEMYUNITSINRANGE push
                            // nothing here; any result comes from the helper. The last two differ
                            // only in the flag passed.
                            this.GetAllUnitsInRange(x, y, range, square != 0);
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITSINRANGE:
                        {
                            float range = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.GetUnitsInRange(x, y, range, false);
                            break;
                        }
                    case CrplCore.STATEMENT.GETENEMYUNITSINRANGE:
                        {
                            float range = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.GetUnitsInRange(x, y, range, true);
                            break;
                        }
                    case CrplCore.STATEMENT.GETCORESWITHVAR:
                        {
                            // GETCORESWITHVAR takes the value from the top and the variable name
                            // beneath it; an empty stack gives a default value and a warning. Each
                            // matching core's uid is pushed, then the count on top, so scripts pop
                            // the count first. The uids come from a HashSet, whose enumeration
                            // order is unspecified.
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data();
                                this.traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + this.commands[this.currentCommandIndex].statement.ToString() + " at line " + command.lineNumber);
                            }
                            string varName = this.GetStringFromStack();
                            HashSet<CRPLTowerManager> crplCoresWithVar = this.GetCrplCoresWithVar(varName, value);
                            foreach (CRPLTowerManager crpltowerManager in crplCoresWithVar)
                            {
                                this.stack.Push(new CrplCore.Data((int)crpltowerManager.unitUID));
                            }
                            this.stack.Push(new CrplCore.Data(crplCoresWithVar.Count));
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITAT:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            int unitAt = this.GetUnitAt(x, y);
                            this.stack.Push(new CrplCore.Data(unitAt));
                            break;
                        }
                    case CrplCore.STATEMENT.GETTECHARTIFACTTYPE:
                        {
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            // Anything that is not a TechArtifactManager, including an unknown
                            // uid, reads as "UNKNOWN".
                            if (unit is TechArtifactManager)
                            {
                                this.stack.Push(new CrplCore.Data((unit as TechArtifactManager).techType.ToString()));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data("UNKNOWN"));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTECHARTIFACTTYPE:
                        {
                            string techType = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is TechArtifactManager)
                            {
                                // The name is upper-cased and parsed exactly against TECH_TYPE. An
                                // unknown name leaves the type unchanged, with no warning.
                                try
                                {
                                    (unit as TechArtifactManager).techType = (TechArtifactManager.TECH_TYPE)Enum.Parse(typeof(TechArtifactManager.TECH_TYPE), techType.ToUpper());
                                }
                                catch (Exception)
                                {
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTERRAIN:
                        {
                            // SETTERRAIN pops the height from the top, then y and x. The script
                            // level is lowered by one unless it is -1, and only stored values
                            // -1..9 pass. A result of -1, from script -1 or 0, is written as 500,
                            // the void value. Script 1 stores 0, script 10 stores 9, and 11 is
                            // ignored.
                            int height = this.GetIntFromStack();
                            if (height != -1)
                            {
                                height--;
                            }
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (height >= -1 && height <= 9)
                            {
                                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                                {
                                    if (height == -1)
                                    {
                                        height = 500;
                                    }
                                    int currentHeight = GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
                                    // partialTerraform for the cell is reset even when the height
                                    // does not change.
                                    GameSpace.instance.terrain.partialTerraform[x + y * GameSpace.GAMESPACE_WIDTH] = 0;
                                    // Only a real change runs PostProcessTerrain, the single-cell
                                    // render and UpdateCollectors.
                                    if (height != currentHeight)
                                    {
                                        GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH] = height;
                                        GameSpace.instance.terrain.PostProcessTerrain();
                                        GameSpace.instance.terrain.RenderTerrain(x, y, 0, false);
                                        this.UpdateCollectors(x, y);
                                    }
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETVOID:
                        {
                            // 500 is the stored height that GETTERRAIN reports as -1 and GETVOID
                            // as void.
                            int voidHeight = 500;
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                break;
                            }
                            int currentHeight = GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
                            if (voidHeight != currentHeight)
                            {
                                // Besides the height, SETVOID sets terraformLevels to -1 for the
                                // cell and renders with mode 1 instead of the 0 used by
                                // SETTERRAIN. An already-void cell is left untouched.
                                GameSpace.instance.terrain.terraformLevels[x + y * GameSpace.GAMESPACE_WIDTH] = -1;
                                GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH] = voidHeight;
                                GameSpace.instance.terrain.PostProcessTerrain();
                                GameSpace.instance.terrain.RenderTerrain(x, y, 1, false);
                                this.UpdateCollectors(x, y);
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETWALL:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // Wall amounts are clamped to 0..1 and stored scaled by 1,000,000: 0.5
                            // stores 500000 and 1.7 stores 1000000. Only a changed value updates
                            // collectors and forces a digitalis refresh.
                            if (amount < 0f)
                            {
                                amount = 0f;
                            }
                            if (amount > 1f)
                            {
                                amount = 1f;
                            }
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                break;
                            }
                            int wall = (int)(amount * 1000000f);
                            int currentWall = GameSpace.instance.terrain.walls[x + y * GameSpace.GAMESPACE_WIDTH];
                            if (wall != currentWall)
                            {
                                GameSpace.instance.terrain.walls[x + y * GameSpace.GAMESPACE_WIDTH] = wall;
                                this.UpdateCollectors(x, y);
                                GameSpace.instance.digitalis.forceRefresh = true;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTERRAIN:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(-1));
                            }
                            else
                            {
                                // Converts the stored level to a script level: stored h reads as h
                                // + 1, except 500, which reads as -1. Off-map cells also read as
                                // -1.
                                int height = GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
                                if (height != 500)
                                {
                                    height++;
                                }
                                else
                                {
                                    height = -1;
                                }
                                this.stack.Push(new CrplCore.Data(height));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETVOID:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                // Off-map cells count as void, so GETVOID pushes 1 for them.
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                int height = GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
                                this.stack.Push(new CrplCore.Data((height == 500) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETWALL:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                int wall = GameSpace.instance.terrain.walls[x + y * GameSpace.GAMESPACE_WIDTH];
                                // Walls read back through GetFloatFromCreeper. Off-map cells read
                                // as int 0.
                                this.stack.Push(new CrplCore.Data(this.GetFloatFromCreeper(wall)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTERRAINOVERRIDE:
                        {
                            int height = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            // Terrain overrides are stored raw, without SETTERRAIN's shift of one.
                            // Only -1..2147 is accepted; other values are ignored.
                            if (height >= -1 && height <= 2147)
                            {
                                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                                {
                                    GameSpace.instance.creeperSimulation.terrainOverride[x + y * GameSpace.GAMESPACE_WIDTH] = height;
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTERRAINOVERRIDE:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.terrainOverride[x + y * GameSpace.GAMESPACE_WIDTH]));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETWIND:
                        {
                            // SETWIND pops downBias from the top, then rightBias, and stores both
                            // as ints.
                            int downBias = this.GetIntFromStack();
                            int rightBias = this.GetIntFromStack();
                            GameSpace.instance.creeperSimulation.RIGHTBIAS = rightBias;
                            GameSpace.instance.creeperSimulation.DOWNBIAS = downBias;
                            break;
                        }
                    case CrplCore.STATEMENT.SETFIELDCELL:
                        {
                            // SETFIELDCELL pops goodRightLeft from the top, then goodDownUp,
                            // evilRightLeft, evilDownUp, y and x. GETFIELDCELL pushes the four
                            // fields in the same order, evilDownUp first and goodRightLeft on top.
                            int goodRightLeft = this.GetIntFromStack();
                            int goodDownUp = this.GetIntFromStack();
                            int evilRightLeft = this.GetIntFromStack();
                            int evilDownUp = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.creeperSimulation.fieldsEvilDownUp[x + y * GameSpace.GAMESPACE_WIDTH] = evilDownUp;
                                GameSpace.instance.creeperSimulation.fieldsEvilRightLeft[x + y * GameSpace.GAMESPACE_WIDTH] = evilRightLeft;
                                GameSpace.instance.creeperSimulation.fieldsGoodDownUp[x + y * GameSpace.GAMESPACE_WIDTH] = goodDownUp;
                                GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[x + y * GameSpace.GAMESPACE_WIDTH] = goodRightLeft;
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPINFIELDCELL:
                        {
                            // SETPINFIELDCELL's push order is x, y, evil, good. GETPINFIELDCELL
                            // pushes evil, then good.
                            int pinGood = this.GetIntFromStack();
                            int pinEvil = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.creeperSimulation.pinFieldsEvil[x + y * GameSpace.GAMESPACE_WIDTH] = pinEvil;
                                GameSpace.instance.creeperSimulation.pinFieldsGood[x + y * GameSpace.GAMESPACE_WIDTH] = pinGood;
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETFIELDCELL:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsEvilDownUp[x + y * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsEvilRightLeft[x + y * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsGoodDownUp[x + y * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[x + y * GameSpace.GAMESPACE_WIDTH]));
                            }
                            else
                            {
                                // Off-map reads still push four zeros, so the stack has the same
                                // shape as in the on-map case.
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETPINFIELDCELL:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.pinFieldsEvil[x + y * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.pinFieldsGood[x + y * GameSpace.GAMESPACE_WIDTH]));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETCELLOCCUPIEDCOUNT:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.occupiedMap[x + y * GameSpace.GAMESPACE_WIDTH]));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCELLOCCUPIEDCOUNT:
                        {
                            int count = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                // SETCELLOCCUPIEDCOUNT overwrites occupiedMap for the cell with
                                // the popped count; the count itself is not range-checked.
                                GameSpace.instance.occupiedMap[x + y * GameSpace.GAMESPACE_WIDTH] = count;
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLETOWERFIELD:
                        {
                            // ENABLETOWERFIELD pops linearDecay from the top, then angle,
                            // goodStrength, evilStrength and radius. Other unit types discard
                            // them.
                            int linearDecay = this.GetIntFromStack();
                            float angle = this.GetFloatFromStack();
                            int goodStrength = this.GetIntFromStack();
                            int evilStrength = this.GetIntFromStack();
                            int radius = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).DeployField(radius, evilStrength, goodStrength, angle, linearDecay != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.DISABLETOWERFIELD:
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).UndeployField();
                        }
                        break;
                    case CrplCore.STATEMENT.CREATEUNIT:
                        {
                            // CREATEUNIT pops y, x, then the type name, and pushes whatever
                            // CreateUnit returns.
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            string type = this.GetStringFromStack();
                            this.stack.Push(new CrplCore.Data(this.CreateUnit(type, x, y)));
                            break;
                        }
                    case CrplCore.STATEMENT.ADDSCRIPTTOUNIT:
                        {
                            string path = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            this.AddScriptToUnit(uid, path);
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCRIPTVAR:
                        {
                            // SETSCRIPTVAR pops the value from the top, then the variable name,
                            // script path and uid. An empty stack gives a default value and a
                            // warning naming the statement and script line.
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data();
                                this.traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + this.commands[this.currentCommandIndex].statement.ToString() + " at line " + command.lineNumber);
                            }
                            string varName = this.GetStringFromStack();
                            string path = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            this.SetScriptVar(uid, path, varName, value);
                            break;
                        }
                    case CrplCore.STATEMENT.GETSCRIPTVAR:
                        {
                            // GETSCRIPTVAR pops the name, path and uid and pushes exactly one
                            // value from GetScriptVar.
                            string varName = this.GetStringFromStack();
                            string path = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            CrplCore.Data value = this.GetScriptVar(uid, path, varName);
                            this.stack.Push(value);
                            break;
                        }
                    case CrplCore.STATEMENT.SELF:
                        // SELF pushes this unit's uid narrowed to int, the same form every uid
                        // argument here is read in.
                        this.stack.Push(new CrplCore.Data((int)this.baseUnit.unitUID));
                        break;
                    case CrplCore.STATEMENT.GETUNITATTRIBUTE:
                        {
                            // GETUNITATTRIBUTE pushes nothing here; the result comes from
                            // GetUnitAttribute. Attribute numbers are ints such as those the
                            // CONST_ statements at the end of the switch push.
                            int attribute = this.GetIntFromStack();
                            int uid = this.GetIntFromStack();
                            this.GetUnitAttribute(uid, attribute);
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITATTRIBUTE:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data();
                                this.traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + this.commands[this.currentCommandIndex].statement.ToString() + " at line " + command.lineNumber);
                            }
                            int attribute = this.GetIntFromStack();
                            int uid = this.GetIntFromStack();
                            this.SetUnitAttribute(uid, attribute, value);
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITTYPE:
                        {
                            int uid = this.GetIntFromStack();
                            this.stack.Push(new CrplCore.Data(this.GetUnitType(uid)));
                            break;
                        }
                    case CrplCore.STATEMENT.QUEUEMOVE:
                        {
                            // Queued moves are stepped at the start of each call, before any
                            // statement runs. A move queued now therefore does not move the unit
                            // during this run.
                            float speed = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.QueueMove(x, y, speed);
                            break;
                        }
                    case CrplCore.STATEMENT.GETQUEUEDMOVECOUNT:
                        // The count includes the head move, even while it is suspended.
                        this.stack.Push(new CrplCore.Data(this.movementQueue.Count));
                        break;
                    case CrplCore.STATEMENT.ABORTMOVE:
                        if (this.movementQueue.Count > 0)
                        {
                            // ABORTMOVE drops only the current head; the next move starts on the
                            // following call.
                            this.movementQueue.RemoveFirst();
                        }
                        break;
                    case CrplCore.STATEMENT.SUSPENDMOVE:
                        {
                            // Negative cycle counts become 0, which ends any suspension. The count
                            // is written to the head move only, by the same remove-and-re-add used
                            // in the per-call step.
                            int cycles = this.GetIntFromStack();
                            if (cycles < 0)
                            {
                                cycles = 0;
                            }
                            if (this.movementQueue.Count > 0)
                            {
                                CrplCore.Movement movement = this.movementQueue.First.Value;
                                movement.suspendCount = cycles;
                                this.movementQueue.RemoveFirst();
                                this.movementQueue.AddFirst(movement);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CLEARQUEUEDMOVES:
                        // CLEARQUEUEDMOVES keeps the move in progress and drops the rest. With one
                        // move or none it does nothing.
                        if (this.movementQueue.Count > 1)
                        {
                            CrplCore.Movement movement = this.movementQueue.First.Value;
                            this.movementQueue.Clear();
                            this.movementQueue.AddLast(movement);
                        }
                        break;
                    case CrplCore.STATEMENT.SETIMAGE:
                        {
                            // SETIMAGE pops the tag from the top, then the image URL and uid.
                            // Images exist only on CRPLTowerManager units and are addressed by
                            // their tag from then on.
                            string tag = this.GetStringFromStack();
                            string imageURL = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                (unit as CRPLTowerManager).SetImage(tag, imageURL);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REMOVEIMAGES:
                        {
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                (unit as CRPLTowerManager).RemoveImages();
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITION:
                        {
                            float z = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            // Infinite coordinates are rejected so they never reach the transform.
                            // An unknown tag or a non-tower unit is also ignored.
                            if (unit is CRPLTowerManager && !float.IsInfinity(x) && !float.IsInfinity(y) && !float.IsInfinity(z))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    image.go.transform.localPosition = new Vector3(x, y, z);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITIONX:
                        {
                            float x = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager && !float.IsInfinity(x))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    image.go.transform.localPosition = new Vector3(x, image.go.transform.localPosition.y, image.go.transform.localPosition.z);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITIONY:
                        {
                            float y = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager && !float.IsInfinity(y))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    image.go.transform.localPosition = new Vector3(image.go.transform.localPosition.x, y, image.go.transform.localPosition.z);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITIONZ:
                        {
                            float z = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager && !float.IsInfinity(z))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    image.go.transform.localPosition = new Vector3(image.go.transform.localPosition.x, image.go.transform.localPosition.y, z);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEROTATION:
                        {
                            float angle = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager && !float.IsInfinity(angle))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    // Scripts give angles in radians and Unity uses degrees;
                                    // 57.29578 converts, so 1.5708 becomes about 90 degrees. Unity
                                    // reads eulerAngles back normalised to 0..360, so an angle set
                                    // as -1.5708 comes back from GETIMAGEROTATION as about 4.712.
                                    image.go.transform.eulerAngles = new Vector3(0f, 0f, angle * 57.29578f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGESCALE:
                        {
                            float scaleY = this.GetFloatFromStack();
                            float scaleX = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager && !float.IsInfinity(scaleX) && !float.IsInfinity(scaleY))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    // Every scale setter resets the z scale to 1.
                                    image.go.transform.localScale = new Vector3(scaleX, scaleY, 1f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGESCALEX:
                        {
                            float scaleX = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager && !float.IsInfinity(scaleX))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    image.go.transform.localScale = new Vector3(scaleX, image.go.transform.localScale.y, 1f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGESCALEY:
                        {
                            float scaleY = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager && !float.IsInfinity(scaleY))
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    image.go.transform.localScale = new Vector3(image.go.transform.localScale.x, scaleY, 1f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGECOLOR:
                        {
                            // SETIMAGECOLOR pops alpha from the top, then blue, green, red, the
                            // tag and the uid. Channels are 0..255 and are divided by 255 for the
                            // CustomImageManager colour.
                            int alpha = this.GetIntFromStack();
                            int blue = this.GetIntFromStack();
                            int green = this.GetIntFromStack();
                            int red = this.GetIntFromStack();
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    image.go.GetComponent<CustomImageManager>().SetColor(new Color((float)red / 255f, (float)green / 255f, (float)blue / 255f, (float)alpha / 255f));
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITION:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localPosition.x));
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localPosition.y));
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localPosition.z));
                                }
                                else
                                {
                                    // When the tag is missing or the unit is not a tower, default
                                    // values are pushed in the same number. Scripts therefore pop
                                    // the same count either way.
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITIONX:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localPosition.x));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITIONY:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localPosition.y));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITIONZ:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localPosition.z));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEROTATION:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    // Converts Unity's 0..360 degrees back to radians with
                                    // 0.0174532924, so the result lies in 0..2π.
                                    this.stack.Push(new CrplCore.Data(image.go.transform.eulerAngles.z * 0.0174532924f));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGESCALE:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localScale.x));
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localScale.y));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGESCALEX:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localScale.x));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGESCALEY:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    this.stack.Push(new CrplCore.Data(image.go.transform.localScale.y));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGECOLOR:
                        {
                            string tag = this.GetStringFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData image = (unit as CRPLTowerManager).GetImageData(tag);
                                if (image != null)
                                {
                                    // Colour channels are scaled back to 0..255, truncated and
                                    // pushed r, g, b, a, with alpha on top. A missing image pushes
                                    // four defaults.
                                    Color color = image.go.GetComponent<CustomImageManager>().color;
                                    this.stack.Push(new CrplCore.Data((int)(color.r * 255f)));
                                    this.stack.Push(new CrplCore.Data((int)(color.g * 255f)));
                                    this.stack.Push(new CrplCore.Data((int)(color.b * 255f)));
                                    this.stack.Push(new CrplCore.Data((int)(color.a * 255f)));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ASCENDTOORBIT:
                        this.baseUnit.AscendToOrbit();
                        break;
                    case CrplCore.STATEMENT.DROPFROMORBIT:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.baseUnit.DropFromOrbit(GameSpace.instance.GetWorldX(x), GameSpace.instance.GetWorldY(y), false);
                            break;
                        }
                    case CrplCore.STATEMENT.MAKERAIN:
                        {
                            float amount = this.GetFloatFromStack();
                            int count = this.GetIntFromStack();
                            // MAKERAIN pops the amount from the top, then the count, and converts
                            // the amount to creeper units first.
                            this.MakeItRain(this.GetCreeperFromFloat(amount), count);
                            break;
                        }
                    case CrplCore.STATEMENT.FIREAOO:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            string type = this.GetStringFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                // The type is compared upper-cased: FREEZE, MASS and CONVERT map
                                // to weapon codes 1, 2 and 3, with the last flag true. Any other
                                // string, or an off-map cell, fires nothing.
                                string typeUpper = type.ToUpper();
                                if (typeUpper == "FREEZE")
                                {
                                    GameSpace.instance.FireOrbitalWeapon(1, x, y, true);
                                }
                                else if (typeUpper == "MASS")
                                {
                                    GameSpace.instance.FireOrbitalWeapon(2, x, y, true);
                                }
                                else if (typeUpper == "CONVERT")
                                {
                                    GameSpace.instance.FireOrbitalWeapon(3, x, y, true);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.FAILMISSION:
                        GameSpace.instance.FailMission();
                        break;
                    case CrplCore.STATEMENT.PLAYSOUND:
                        {
                            string sound = this.GetStringFromStack();
                            CustomSounds.Play(sound);
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWCONVERSATION:
                        // SHOWCONVERSATION, ADDCONVERSATIONMESSAGE, CLEARCONVERSATION and
                        // DESTROYCONVERSATION act on this unit's own dialog, and only for
                        // CRPLTowerManager units. ADDCONVERSATIONMESSAGE pops the message from the
                        // top, then the character number.
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).ShowMessageDialog();
                        }
                        break;
                    case CrplCore.STATEMENT.ADDCONVERSATIONMESSAGE:
                        {
                            string message = this.GetStringFromStack();
                            int character = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).AddMessageDialogMessage(character, message);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CLEARCONVERSATION:
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).ClearMessageDialog();
                        }
                        break;
                    case CrplCore.STATEMENT.DESTROYCONVERSATION:
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).DestroyMessageDialog();
                        }
                        break;
                    case CrplCore.STATEMENT.SHOWOPENINGCONVERSATION:
                        {
                            MessageDialogManager dialog = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
                            // Showing restarts the opening conversation at its first message. An
                            // empty conversation is not shown at all.
                            if (dialog.messages.Count > 0)
                            {
                                dialog.currentMessage = 0;
                                dialog.Show();
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CLOSEOPENINGCONVERSATION:
                        // Hide is called only while MessageDialogManager reports the dialog as
                        // showing.
                        if (MessageDialogManager.messageDialogManagerShowing)
                        {
                            UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>().Hide();
                        }
                        break;
                    case CrplCore.STATEMENT.SETPOPUPTEXT:
                        {
                            // The popup settings are stored on the tower and discarded for other
                            // unit types. SETPOPUPTEXTALWAYSVISIBLE treats any non-zero value as
                            // true.
                            string popupText = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupText = popupText;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPOPUPTEXTX:
                        {
                            float popupTextX = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupTextX = popupTextX;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPOPUPTEXTY:
                        {
                            float popupTextY = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupTextY = popupTextY;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPOPUPTEXTALWAYSVISIBLE:
                        {
                            int alwaysVisible = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupTextAlwaysVisible = (alwaysVisible != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXT:
                        {
                            // SETTEXT and the other SETTEXT statements store label properties on
                            // this tower unit. Colour channels are 0..255 divided by 255, with
                            // alpha on top. Anchor and alignment are stored as the raw strings.
                            string label = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).text = label;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTCOLOR:
                        {
                            int alpha = this.GetIntFromStack();
                            int blue = this.GetIntFromStack();
                            int green = this.GetIntFromStack();
                            int red = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textColor = new Color((float)red / 255f, (float)green / 255f, (float)blue / 255f, (float)alpha / 255f);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTSIZE:
                        {
                            float textSize = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textSize = textSize;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTX:
                        {
                            float textX = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textX = textX;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTY:
                        {
                            float textY = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textY = textY;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTZ:
                        {
                            float textZ = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textZ = textZ;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTANCHOR:
                        {
                            string textAnchor = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textAnchor = textAnchor;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTALIGNMENT:
                        {
                            string textAlignment = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textAlignment = textAlignment;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTROTATION:
                        {
                            float textRotation = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textRotation = textRotation;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWMESSAGE:
                        {
                            // SHOWMESSAGE pops y from the top, then x, then the text. Literal
                            // backslash-n and backslash-t pairs in the text become a newline and a
                            // tab, so Line1\nLine2 shows on two lines. The message is not
                            // dismissible; SHOWMESSAGEDISMISSIBLE differs only in that flag.
                            GameSpace.instance.messageY = this.GetFloatFromStack();
                            GameSpace.instance.messageX = this.GetFloatFromStack();
                            string message = this.GetStringFromStack();
                            message = message.Replace("\\n", "\n");
                            message = message.Replace("\\t", "\t");
                            GameSpace.instance.message = message;
                            GameSpace.instance.messageDismissible = false;
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWMESSAGEDISMISSIBLE:
                        {
                            GameSpace.instance.messageY = this.GetFloatFromStack();
                            GameSpace.instance.messageX = this.GetFloatFromStack();
                            string message = this.GetStringFromStack();
                            message = message.Replace("\\n", "\n");
                            message = message.Replace("\\t", "\t");
                            GameSpace.instance.message = message;
                            GameSpace.instance.messageDismissible = true;
                            break;
                        }
                    case CrplCore.STATEMENT.WASMESSAGEDISMISSED:
                        // Reading clears the flag, so each dismissal is reported once. Further
                        // calls return 0 until the next dismissal.
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.messageDismissed ? 1 : 0));
                        GameSpace.instance.messageDismissed = false;
                        break;
                    case CrplCore.STATEMENT.CONVERSATIONSHOWING:
                        {
                            GameObject panel = UberFind.Find("UI Root (2D)", "MessageDialogPanel");
                            int showing = 0;
                            // The loop stops at the first active child and pushes 1. Only when no
                            // child is active is 0 pushed, so exactly one value results.
                            for (int i = 0; i < panel.transform.childCount && showing == 0; i++)
                            {
                                if (panel.transform.GetChild(i).gameObject.activeSelf)
                                {
                                    this.stack.Push(new CrplCore.Data(1));
                                    showing = 1;
                                }
                            }
                            if (showing == 0)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWGAMEEVENTTAG:
                        {
                            // SHOWGAMEEVENTTAG's push order is colour, icon, line1, line2, x, y.
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            string line2 = this.GetStringFromStack();
                            string line1 = this.GetStringFromStack();
                            string icon = this.GetStringFromStack();
                            string color = this.GetStringFromStack();
                            this.CreateGameEventTag(color, icon, line1, line2, x, y);
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEINDICATORARROW:
                        {
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            string tag = this.GetStringFromStack();
                            // Arrows are registered under "indicatorarrow_" plus the tag, so
                            // DESTROYINDICATORARROW must be given the same tag.
                            GameObject arrow = IndicatorArrowManager.Create("indicatorarrow_" + tag);
                            if (arrow != null)
                            {
                                // Screen pixel coordinates are shifted to a centre origin using
                                // integer halves of the screen size. On a 1920 by 1080 screen,
                                // (100, 100) becomes (-860, -440).
                                arrow.transform.localPosition = new Vector3(x - (float)(Screen.width / 2), y - (float)(Screen.height / 2), -1f);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.DESTROYINDICATORARROW:
                        {
                            string tag = this.GetStringFromStack();
                            IndicatorArrowManager.Destroy("indicatorarrow_" + tag);
                            break;
                        }
                    case CrplCore.STATEMENT.GETCURRENTBUILDTAB:
                        // The tabs are tested in a fixed order, and the first whose local x is
                        // above -1 wins. If none is, NONE is pushed.
                        if (GameSpace.instance.infrastructureTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("STRUCTURE"));
                        }
                        else if (GameSpace.instance.weaponsTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("WEAPONS"));
                        }
                        else if (GameSpace.instance.titansTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("TITANS"));
                        }
                        else if (GameSpace.instance.orbitalTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("ORBITAL"));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data("NONE"));
                        }
                        break;
                    case CrplCore.STATEMENT.DESTROY:
                        {
                            // DESTROY pops the mode from the top, then the uid; DestroyUnit
                            // decides what each mode does.
                            int mode = this.GetIntFromStack();
                            int uid = this.GetIntFromStack();
                            this.DestroyUnit(uid, mode);
                            break;
                        }
                    case CrplCore.STATEMENT.DESTROYALLENEMYUNITS:
                        {
                            int mode = this.GetIntFromStack();
                            // All targets are fetched with GetNullifierTargets(0, 0, 100000). Each
                            // one not already destroyed is destroyed with the popped mode; a null
                            // list destroys nothing.
                            List<UnitManager> nullifierTargets = NullifierManager.GetNullifierTargets(0, 0, 100000);
                            if (nullifierTargets != null)
                            {
                                foreach (UnitManager unitManager in nullifierTargets)
                                {
                                    if (!unitManager.destroyed)
                                    {
                                        this.DestroyUnit(unitManager, mode);
                                    }
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.DAMAGE:
                        {
                            float amount = this.GetFloatFromStack();
                            int uid = this.GetIntFromStack();
                            this.DamageUnit(uid, amount);
                            break;
                        }
                    case CrplCore.STATEMENT.ARTIFACTCOLLECTED:
                    {
                        string name = this.GetStringFromStack();
                        // Pushes 1 when ArtifactStats holds data under the popped name, otherwise
                        // 0.
                        if (ArtifactStats.GetData(name) != null)
                        {
                            this.stack.Push(new CrplCore.Data(1));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data(0));
                        }
                        break;
                    }
                    case CrplCore.STATEMENT.SETBUILDLIMIT:
                        {
                            // SETBUILDLIMIT pops the limit from the top, then the unit name.
                            // Limits below -1 become -1. The upper-cased name is looked up in
                            // UNITS, COMMANDNODE is handled separately, and unknown names are
                            // ignored.
                            int limit = this.GetIntFromStack();
                            if (limit < -1)
                            {
                                limit = -1;
                            }
                            string unitName = this.GetStringFromStack().ToUpper();
                            if (CrplCore.UNITS.ContainsKey(unitName))
                            {
                                string unitType = CrplCore.UNITS[unitName];
                                UnitSettings.SetUnitLimit(unitType, limit);
                            }
                            else if (unitName == "COMMANDNODE")
                            {
                                UnitSettings.SetUnitLimit(UnitSettings.UNIT_COMMANDNODE, limit);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTECHLIMIT:
                    {
                        string tech = this.GetStringFromStack();
                        // Tech names are compared upper-cased against a fixed set and mapped to
                        // techLimits keys. SINGULARITY reads allowSingularity as 1 or 0, and
                        // unknown names push 0.
                        if (tech.ToUpper() == "ENERGYSTORAGE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechEnergyStorage"]));
                        }
                        else if (tech.ToUpper() == "ACSTORAGE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechACStorage"]));
                        }
                        else if (tech.ToUpper() == "PACKETSPEED")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechPacketSpeed"]));
                        }
                        else if (tech.ToUpper() == "ENERGYEFFICIENCY")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechEnergyEfficiency"]));
                        }
                        else if (tech.ToUpper() == "OREEFFICIENCY")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechOreEfficiency"]));
                        }
                        else if (tech.ToUpper() == "BUILDSPEED")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechBuildSpeed"]));
                        }
                        else if (tech.ToUpper() == "MOVESPEED")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechMoveSpeed"]));
                        }
                        else if (tech.ToUpper() == "FIRERATE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechFireRate"]));
                        }
                        else if (tech.ToUpper() == "FIRERANGE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechFireRange"]));
                        }
                        else if (tech.ToUpper() == "SINGULARITY")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.allowSingularity ? 1 : 0));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data(0));
                        }
                        break;
                    }
                    case CrplCore.STATEMENT.SETTECHLIMIT:
                    {
                        // SETTECHLIMIT pops the limit from the top, then the name. Values below -1
                        // become -1. Efficiency and build-speed limits are capped at 10, and move
                        // speed, fire rate and fire range at 5. Example: FIRERATE 8 stores 5 and
                        // FIRERATE -4 stores -1. SINGULARITY stores only whether the limit is
                        // non-zero, and unknown names are ignored.
                        int limit = this.GetIntFromStack();
                        string tech = this.GetStringFromStack();
                        if (limit < -1)
                        {
                            limit = -1;
                        }
                        if (tech.ToUpper() == "ENERGYSTORAGE")
                        {
                            UnitSettings.techLimits["TechEnergyStorage"] = limit;
                        }
                        else if (tech.ToUpper() == "ACSTORAGE")
                        {
                            UnitSettings.techLimits["TechACStorage"] = limit;
                        }
                        else if (tech.ToUpper() == "PACKETSPEED")
                        {
                            UnitSettings.techLimits["TechPacketSpeed"] = limit;
                        }
                        else if (tech.ToUpper() == "ENERGYEFFICIENCY")
                        {
                            if (limit > 10)
                            {
                                limit = 10;
                            }
                            UnitSettings.techLimits["TechEnergyEfficiency"] = limit;
                        }
                        else if (tech.ToUpper() == "OREEFFICIENCY")
                        {
                            if (limit > 10)
                            {
                                limit = 10;
                            }
                            UnitSettings.techLimits["TechOreEfficiency"] = limit;
                        }
                        else if (tech.ToUpper() == "BUILDSPEED")
                        {
                            if (limit > 10)
                            {
                                limit = 10;
                            }
                            UnitSettings.techLimits["TechBuildSpeed"] = limit;
                        }
                        else if (tech.ToUpper() == "MOVESPEED")
                        {
                            if (limit > 5)
                            {
                                limit = 5;
                            }
                            UnitSettings.techLimits["TechMoveSpeed"] = limit;
                        }
                        else if (tech.ToUpper() == "FIRERATE")
                        {
                            if (limit > 5)
                            {
                                limit = 5;
                            }
                            UnitSettings.techLimits["TechFireRate"] = limit;
                        }
                        else if (tech.ToUpper() == "FIRERANGE")
                        {
                            if (limit > 5)
                            {
                                limit = 5;
                            }
                            UnitSettings.techLimits["TechFireRange"] = limit;
                        }
                        else if (tech.ToUpper() == "SINGULARITY")
                        {
                            UnitSettings.allowSingularity = (limit != 0);
                        }
                        break;
                    }
                    case CrplCore.STATEMENT.DISTANCE:
                        {
                            // DISTANCE pops toY from the top, then toX, fromY, fromX, and pushes
                            // the straight-line distance as a float: (0, 0) to (3, 4) gives 5.
                            float toY = this.GetFloatFromStack();
                            float toX = this.GetFloatFromStack();
                            float fromY = this.GetFloatFromStack();
                            float fromX = this.GetFloatFromStack();
                            float distance = Mathf.Sqrt((fromX - toX) * (fromX - toX) + (fromY - toY) * (fromY - toY));
                            this.stack.Push(new CrplCore.Data(distance));
                            break;
                        }
                    case CrplCore.STATEMENT.SHORTESTANGLE:
                        {
                            float toAngle = this.GetFloatFromStack();
                            float fromAngle = this.GetFloatFromStack();
                            // Angles arrive in radians, are converted to degrees for
                            // Util.AngleSpan, and the result is converted back to radians.
                            this.stack.Push(new CrplCore.Data(Util.AngleSpan(fromAngle * 57.29578f, toAngle * 57.29578f) * 0.0174532924f));
                            break;
                        }
                    case CrplCore.STATEMENT.CONCAT:
                        {
                            // CONCAT has the second operand on top, so "ab" "cd" gives "abcd".
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string result = first + second;
                            this.stack.Push(new CrplCore.Data(result));
                            break;
                        }
                    case CrplCore.STATEMENT.SUBSTRING:
                        {
                            int length = this.GetIntFromStack();
                            int startIndex = this.GetIntFromStack();
                            string source = this.GetStringFromStack();
                            // SUBSTRING pops the length from the top, then the start and the
                            // string. Any range not fully inside the string gives an empty string
                            // instead of an exception. Example: "hello" 1 3 gives "ell", while
                            // "hello" 3 5 gives "" because 3 + 5 > 5.
                            if (startIndex < 0 || length < 0 || startIndex + length > source.Length)
                            {
                                this.stack.Push(new CrplCore.Data(string.Empty));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(source.Substring(startIndex, length)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.STARTSWITH:
                        {
                            // STARTSWITH and ENDSWITH pop the prefix or suffix from the top, above
                            // the source string.
                            string prefix = this.GetStringFromStack();
                            string source = this.GetStringFromStack();
                            this.stack.Push(new CrplCore.Data(source.StartsWith(prefix) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.ENDSWITH:
                        {
                            string suffix = this.GetStringFromStack();
                            string source = this.GetStringFromStack();
                            this.stack.Push(new CrplCore.Data(source.EndsWith(suffix) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.SPLIT:
                        {
                            string separators = this.GetStringFromStack();
                            string source = this.GetStringFromStack();
                            // Each character of the separator string is a separator, and empty
                            // pieces are kept: "a,,b" split on "," gives a, an empty string, and
                            // b. An empty separator string makes String.Split split on white
                            // space.
                            string[] parts = source.Split(separators.ToCharArray());
                            List<CrplCore.Data> list = new List<CrplCore.Data>();
                            foreach (string part in parts)
                            {
                                list.Add(new CrplCore.Data(part));
                            }
                            this.stack.Push(new CrplCore.Data(list));
                            break;
                        }
                    case CrplCore.STATEMENT.STRINGTOLIST:
                        {
                            string source = this.GetStringFromStack();
                            List<CrplCore.Data> list = new List<CrplCore.Data>();
                            // One single-character string per UTF-16 code unit, so "abc" becomes a
                            // three-item list.
                            for (int i = 0; i < source.Length; i++)
                            {
                                list.Add(new CrplCore.Data(source.Substring(i, 1)));
                            }
                            this.stack.Push(new CrplCore.Data(list));
                            break;
                        }
                    case CrplCore.STATEMENT.STRINGLENGTH:
                    {
                        string source = this.GetStringFromStack();
                        this.stack.Push(new CrplCore.Data(source.Length));
                        break;
                    }
                    case CrplCore.STATEMENT.TOUPPER:
                    {
                        string source = this.GetStringFromStack();
                        this.stack.Push(new CrplCore.Data(source.ToUpper()));
                        break;
                    }
                    case CrplCore.STATEMENT.TOLOWER:
                    {
                        string source = this.GetStringFromStack();
                        this.stack.Push(new CrplCore.Data(source.ToLower()));
                        break;
                    }
                    case CrplCore.STATEMENT.STRINGREPLACE:
                        {
                            // STRINGREPLACE pops the new value from the top, then the old value
                            // and the source. String.Replace throws on an empty old value, so the
                            // source is pushed unchanged instead.
                            string newValue = this.GetStringFromStack();
                            string oldValue = this.GetStringFromStack();
                            string source = this.GetStringFromStack();
                            if (oldValue == string.Empty)
                            {
                                this.stack.Push(new CrplCore.Data(source));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(source.Replace(oldValue, newValue)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER0:
                        {
                            // SETTIMER0 to SETTIMER3 clamp negative frame counts to 0. The timers
                            // then count down once per call at the top of this method.
                            int frames = this.GetIntFromStack();
                            if (frames < 0)
                            {
                                frames = 0;
                            }
                            this.timers[0] = frames;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER1:
                        {
                            int frames = this.GetIntFromStack();
                            if (frames < 0)
                            {
                                frames = 0;
                            }
                            this.timers[1] = frames;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER2:
                        {
                            int frames = this.GetIntFromStack();
                            if (frames < 0)
                            {
                                frames = 0;
                            }
                            this.timers[2] = frames;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER3:
                        {
                            int frames = this.GetIntFromStack();
                            if (frames < 0)
                            {
                                frames = 0;
                            }
                            this.timers[3] = frames;
                            break;
                        }
                    case CrplCore.STATEMENT.GETTIMER0:
                        this.stack.Push(new CrplCore.Data(this.timers[0]));
                        break;
                    case CrplCore.STATEMENT.GETTIMER1:
                        this.stack.Push(new CrplCore.Data(this.timers[1]));
                        break;
                    case CrplCore.STATEMENT.GETTIMER2:
                        this.stack.Push(new CrplCore.Data(this.timers[2]));
                        break;
                    case CrplCore.STATEMENT.GETTIMER3:
                        this.stack.Push(new CrplCore.Data(this.timers[3]));
                        break;
                    case CrplCore.STATEMENT.ISEDITMODE:
                        this.stack.Push(new CrplCore.Data(GameSpace.GetEditMode() ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.SETSYSTEMINHIBITED:
                        {
                            int inhibited = this.GetIntFromStack();
                            // The inhibited state changes only when a system GUID is set and
                            // SectorManager.ID is 1. The popped flag is consumed either way.
                            if (GameSpace.systemGUIDToUninhibit != null && GameSpace.systemGUIDToUninhibit != string.Empty && SectorManager.ID == 1)
                            {
                                InhibitedManager.SetInhibited(GameSpace.systemGUIDToUninhibit, inhibited != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETINHIBITORCOUNT:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.inhibitors.Count));
                        break;
                    case CrplCore.STATEMENT.FUNC:
                        // FUNC marks the start of the next function, so reaching it by falling
                        // through ends the current one. It returns to the caller's CALL, or at top
                        // level moves the index to the end so the run finishes.
                        if (this.callStack.Count == 0)
                        {
                            this.currentCommandIndex = this.commands.Count;
                        }
                        else
                        {
                            this.currentCommandIndex = this.callStack.Pop();
                        }
                        break;
                    case CrplCore.STATEMENT.CALL:
                        // CALL saves its own index, which the return path pops before the
                        // increment steps past the CALL. It jumps to the FUNC marker itself, and
                        // the increment enters the body. The name is upper-cased to match
                        // funcTable's keys.
                        this.callStack.Push(this.currentCommandIndex);
                        this.currentCommandIndex = this.funcTable[command.data.GetString().ToUpper()];
                        break;
                    case CrplCore.STATEMENT.RETURN:
                        // When RETURN carries an index, it is used only to test whether that index
                        // holds an ENDWHILE or LOOP. If so, one loop frame is dropped, as BREAK
                        // does, and the index is then overwritten by the return below.
                        if (command.data != null)
                        {
                            this.currentCommandIndex = command.data.GetInt();
                            if (this.currentCommandIndex < this.commands.Count)
                            {
                                if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.ENDWHILE)
                                {
                                    this.whileStack.Pop();
                                }
                                else if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.LOOP)
                                {
                                    this.loopStack.Pop();
                                    this.loopStack.Pop();
                                    this.loopStack.Pop();
                                }
                            }
                        }
                        // At top level, RETURN ends the run by moving past the last command.
                        if (this.callStack.Count == 0)
                        {
                            this.currentCommandIndex = this.commands.Count;
                        }
                        else
                        {
                            this.currentCommandIndex = this.callStack.Pop();
                        }
                        break;
                    case CrplCore.STATEMENT.RESERVED0:
                        {
                            // RESERVED0 to RESERVED2 each consume one int and do nothing else;
                            // RESERVED3 to RESERVED8 do nothing.
                            int unused = this.GetIntFromStack();
                            break;
                        }
                    case CrplCore.STATEMENT.RESERVED1:
                        {
                            int unused = this.GetIntFromStack();
                            break;
                        }
                    case CrplCore.STATEMENT.RESERVED2:
                        {
                            int unused = this.GetIntFromStack();
                            break;
                        }
                    case CrplCore.STATEMENT.RESERVED3:
                        break;
                    case CrplCore.STATEMENT.RESERVED4:
                        break;
                    case CrplCore.STATEMENT.RESERVED5:
                        break;
                    case CrplCore.STATEMENT.RESERVED6:
                        break;
                    case CrplCore.STATEMENT.RESERVED7:
                        break;
                    case CrplCore.STATEMENT.RESERVED8:
                        break;
                    case CrplCore.STATEMENT.CONST_COORDX:
                        // The CONST_ statements push fixed ints. The numbers do not follow
                        // statement order: HEALRATE pushes 14, ISDESTROYED 12 and COUNTSFORVICTORY
                        // 27. A new constant must be checked against these values, not numbered by
                        // position.
                        this.stack.Push(new CrplCore.Data(0));
                        break;
                    case CrplCore.STATEMENT.CONST_COORDY:
                        this.stack.Push(new CrplCore.Data(1));
                        break;
                    case CrplCore.STATEMENT.CONST_PIXELCOORDX:
                        this.stack.Push(new CrplCore.Data(2));
                        break;
                    case CrplCore.STATEMENT.CONST_PIXELCOORDY:
                        this.stack.Push(new CrplCore.Data(3));
                        break;
                    case CrplCore.STATEMENT.CONST_ISBUILDING:
                        this.stack.Push(new CrplCore.Data(4));
                        break;
                    case CrplCore.STATEMENT.CONST_BUILDCOST:
                        this.stack.Push(new CrplCore.Data(5));
                        break;
                    case CrplCore.STATEMENT.CONST_CONNECTABLE:
                        this.stack.Push(new CrplCore.Data(6));
                        break;
                    case CrplCore.STATEMENT.CONST_REQUESTPACKETS:
                        this.stack.Push(new CrplCore.Data(7));
                        break;
                    case CrplCore.STATEMENT.CONST_REQUESTACPACKETS:
                        this.stack.Push(new CrplCore.Data(8));
                        break;
                    case CrplCore.STATEMENT.CONST_PACKETREQUESTDELAY:
                        this.stack.Push(new CrplCore.Data(9));
                        break;
                    case CrplCore.STATEMENT.CONST_ACPACKETREQUESTDELAY:
                        this.stack.Push(new CrplCore.Data(10));
                        break;
                    case CrplCore.STATEMENT.CONST_CANREQUESTAMMO:
                        this.stack.Push(new CrplCore.Data(11));
                        break;
                    case CrplCore.STATEMENT.CONST_HEALRATE:
                        this.stack.Push(new CrplCore.Data(14));
                        break;
                    case CrplCore.STATEMENT.CONST_ISDESTROYED:
                        this.stack.Push(new CrplCore.Data(12));
                        break;
                    case CrplCore.STATEMENT.CONST_ISLANDED:
                        this.stack.Push(new CrplCore.Data(13));
                        break;
                    case CrplCore.STATEMENT.CONST_HEALTH:
                        this.stack.Push(new CrplCore.Data(15));
                        break;
                    case CrplCore.STATEMENT.CONST_MAXHEALTH:
                        this.stack.Push(new CrplCore.Data(16));
                        break;
                    case CrplCore.STATEMENT.CONST_AMMO:
                        this.stack.Push(new CrplCore.Data(17));
                        break;
                    case CrplCore.STATEMENT.CONST_MAXAMMO:
                        this.stack.Push(new CrplCore.Data(18));
                        break;
                    case CrplCore.STATEMENT.CONST_AMMOAC:
                        this.stack.Push(new CrplCore.Data(19));
                        break;
                    case CrplCore.STATEMENT.CONST_MAXAMMOAC:
                        this.stack.Push(new CrplCore.Data(20));
                        break;
                    case CrplCore.STATEMENT.CONST_CREATEPZ:
                        this.stack.Push(new CrplCore.Data(21));
                        break;
                    case CrplCore.STATEMENT.CONST_DESTROYONDAMAGE:
                        this.stack.Push(new CrplCore.Data(22));
                        break;
                    case CrplCore.STATEMENT.CONST_TAKEMAPSPACE:
                        this.stack.Push(new CrplCore.Data(23));
                        break;
                    case CrplCore.STATEMENT.CONST_CELLWIDTH:
                        this.stack.Push(new CrplCore.Data(24));
                        break;
                    case CrplCore.STATEMENT.CONST_CELLHEIGHT:
                        this.stack.Push(new CrplCore.Data(25));
                        break;
                    case CrplCore.STATEMENT.CONST_SUPPORTSDIGITALIS:
                        this.stack.Push(new CrplCore.Data(26));
                        break;
                    case CrplCore.STATEMENT.CONST_NULLIFIERDAMAGES:
                        this.stack.Push(new CrplCore.Data(28));
                        break;
                    case CrplCore.STATEMENT.CONST_NULLIFIERDAMAGEAMT:
                        this.stack.Push(new CrplCore.Data(29));
                        break;
                    case CrplCore.STATEMENT.CONST_SNIPERTARGET:
                        this.stack.Push(new CrplCore.Data(30));
                        break;
                    case CrplCore.STATEMENT.CONST_SNIPERIGNORELOS:
                        this.stack.Push(new CrplCore.Data(31));
                        break;
                    case CrplCore.STATEMENT.CONST_BEAMTARGET:
                        this.stack.Push(new CrplCore.Data(32));
                        break;
                    case CrplCore.STATEMENT.CONST_THORTARGET:
                        this.stack.Push(new CrplCore.Data(33));
                        break;
                    case CrplCore.STATEMENT.CONST_DESTROYMODE:
                        this.stack.Push(new CrplCore.Data(34));
                        break;
                    case CrplCore.STATEMENT.CONST_COUNTSFORVICTORY:
                        this.stack.Push(new CrplCore.Data(27));
                        break;
                    case CrplCore.STATEMENT.CONST_SHOWHEALTHBAR:
                        this.stack.Push(new CrplCore.Data(35));
                        break;
                    case CrplCore.STATEMENT.CONST_SHOWAMMOBAR:
                        this.stack.Push(new CrplCore.Data(36));
                        break;
                    case CrplCore.STATEMENT.CONST_SHOWAMMOACBAR:
                        this.stack.Push(new CrplCore.Data(37));
                        break;
                }
                // If a statement leaves this script without a unit, the run stops at once, without
                // the usual increment or stack reset.
                if (this.baseUnit == null)
                {
                    break;
                }
                // The cap warning is queued once per capped run, just before the run is reset
                // below.
                if (executedCount >= MAX_COMMANDS)
                {
                    this.traceQueue.Enqueue("WARNING: Exceeded max number of instructions(" + MAX_COMMANDS + ") per game loop.");
                }
                // Steps to the next statement; the jumps above set the index one short of where
                // execution should continue.
                this.currentCommandIndex++;
                // End of run, reached by passing the last command or hitting the cap. All four
                // stacks are cleared, so only variables, timers and moves carry over between runs.
                // A capped run therefore restarts from index 0 on its next call instead of
                // resuming.
                if (this.currentCommandIndex >= this.commands.Count || executedCount >= MAX_COMMANDS)
                {
                    this.currentCommandIndex = 0;
                    this.stack.Clear();
                    this.callStack.Clear();
                    this.whileStack.Clear();
                    this.loopStack.Clear();
                    // A normal run also drops any pending delay and starts at 0 next time. An
                    // AWAKE or GAMELOADED run instead restores the index where the main script was
                    // interrupted, though that script's operand stack was cleared with the rest.
                    if (!this.bypassDelay)
                    {
                        this.delay = 0;
                        this.currentDelayCount = 0;
                        break;
                    }
                    this.currentCommandIndex = this.bypassDelaycci;
                    break;
                }
                else
                {
                    // A DELAY executed in this run stops it here with the index already past
                    // DELAY. The next call's delay gate counts down before resuming there.
                    if (!this.bypassDelay && this.delay > 0)
                    {
                        break;
                    }
                }
            }
            // Units collected in createdUnits during this run are updated now. Each script core of
            // a CRPLTowerManager gets PreGameUpdate before the unit's own GameUpdate. The list is
            // then emptied, so each unit is handled once.
            if (this.createdUnits.Count > 0)
            {
                foreach (UnitManager createdUnit in this.createdUnits)
                {
                    if (createdUnit is CRPLTowerManager && (createdUnit as CRPLTowerManager).crplCores != null)
                    {
                        foreach (CrplCore crplCore in (createdUnit as CRPLTowerManager).crplCores)
                        {
                            crplCore.PreGameUpdate();
                        }
                    }
                    createdUnit.GameUpdate();
                }
                this.createdUnits.Clear();
            }
        }
    }
}
