// open the part, shape it, play a workflow
open part

{
  select face 1
  extrude 10
}
play.uic
close
